// Stand-in for 2D Toolkit's UI controls: clickable item, toggle button, scrollable area and text
// input. No touch handling of their own: the host presses them with SimulateClick, and a scroll
// area coasts by its swipe velocity on Update.
using System;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
    public GameObject sendMessageTarget;
    public string SendMessageOnDownMethodName = string.Empty;
    public string SendMessageOnUpMethodName = string.Empty;
    public string SendMessageOnClickMethodName = string.Empty;
    public string SendMessageOnReleaseMethodName = string.Empty;

    public event Action OnDown;
    public event Action OnUp;
    public event Action OnClick;
    public event Action OnRelease;
    public event Action<tk2dUIItem> OnDownUIItem;
    public event Action<tk2dUIItem> OnUpUIItem;
    public event Action<tk2dUIItem> OnClickUIItem;
    public event Action<tk2dUIItem> OnReleaseUIItem;

    public bool IsPressed { get; private set; }

    /// <summary>A full press on the item: down, up, click, release (events, then the message).</summary>
    public void SimulateClick()
    {
        SimulateDown();
        SimulateUpClickRelease();
    }

    public void SimulateDown()
    {
        IsPressed = true;
        if (OnDown != null) OnDown();
        if (OnDownUIItem != null) OnDownUIItem(this);
        DoSendMessage(SendMessageOnDownMethodName);
    }

    public void SimulateUpClickRelease()
    {
        if (!IsPressed)
            return;
        if (OnUp != null) OnUp();
        if (OnUpUIItem != null) OnUpUIItem(this);
        DoSendMessage(SendMessageOnUpMethodName);
        if (OnClick != null) OnClick();
        if (OnClickUIItem != null) OnClickUIItem(this);
        DoSendMessage(SendMessageOnClickMethodName);
        IsPressed = false;
        if (OnRelease != null) OnRelease();
        if (OnReleaseUIItem != null) OnReleaseUIItem(this);
        DoSendMessage(SendMessageOnReleaseMethodName);
    }

    void DoSendMessage(string methodName)
    {
        if (sendMessageTarget != null && !string.IsNullOrEmpty(methodName))
            sendMessageTarget.SendMessage(methodName, this, SendMessageOptions.RequireReceiver);
    }
}

public class tk2dUIToggleButton : MonoBehaviour
{
    public GameObject sendMessageTarget;
    public string SendMessageOnToggleMethodName = string.Empty;
    public GameObject offStateGO;
    public GameObject onStateGO;

    bool isOn = true;

    public event Action<tk2dUIToggleButton> OnToggle;

    /// <summary>Setting it raises OnToggle when it changes, but sends no message (as in tk2d).</summary>
    public bool IsOn
    {
        get { return isOn; }
        set
        {
            if (isOn != value)
            {
                isOn = value;
                SetState();
                if (OnToggle != null) OnToggle(this);
            }
        }
    }

    /// <summary>A click: flips IsOn, raises OnToggle, then sends SendMessageOnToggleMethodName.</summary>
    public void SimulateClick()
    {
        isOn = !isOn;
        SetState();
        if (OnToggle != null) OnToggle(this);
        if (sendMessageTarget != null && !string.IsNullOrEmpty(SendMessageOnToggleMethodName))
            sendMessageTarget.SendMessage(SendMessageOnToggleMethodName, this, SendMessageOptions.RequireReceiver);
    }

    void Start()
    {
        SetState();
    }

    void SetState()
    {
        if (offStateGO != null && offStateGO.activeSelf == isOn) offStateGO.SetActive(!isOn);
        if (onStateGO != null && onStateGO.activeSelf != isOn) onStateGO.SetActive(isOn);
    }
}

/// <summary>Vertical scroll area: Value 0..1 places contentContainer between 0 and ContentLength - VisibleAreaLength.</summary>
public class tk2dUIScrollableArea : MonoBehaviour
{
    public GameObject contentContainer;
    public string SendMessageOnScrollMethodName = string.Empty;
    public GameObject sendMessageTarget;

    // Public here, private in stock tk2d (the project exposes them).
    public bool isSwipeScrollingInProgress;
    public float swipeCurrVelocity;

    float contentLength;
    float visibleAreaLength;
    float percent;
    bool isBackgroundButtonDown;

    public event Action<tk2dUIScrollableArea> OnScroll;

    public float ContentLength
    {
        get { return contentLength; }
        set { ChangeLengths(value, visibleAreaLength); }
    }

    public float VisibleAreaLength
    {
        get { return visibleAreaLength; }
        set { ChangeLengths(contentLength, value); }
    }

    public float Value
    {
        get { return percent; }
        set
        {
            float v = Mathf.Clamp(value, 0f, 1f);
            if (v != percent)
            {
                percent = v;
                SetContentPosition(Mathf.Max(0f, (contentLength - visibleAreaLength) * percent));
                Scrolled();
            }
        }
    }

    /// <summary>Press on the background: holds the content (swipe start).</summary>
    public void BackgroundButtonDown()
    {
        if (contentLength > visibleAreaLength)
        {
            isBackgroundButtonDown = true;
            swipeCurrVelocity = 0f;
        }
    }

    /// <summary>Release: if a swipe is in progress the content coasts by swipeCurrVelocity.</summary>
    public void BackgroundButtonRelease()
    {
        isBackgroundButtonDown = false;
    }

    void Update()
    {
        if (isBackgroundButtonDown || !isSwipeScrollingInProgress || contentContainer == null)
            return;
        float maxDest = contentLength - visibleAreaLength;
        float dest = contentContainer.transform.localPosition.y;
        float threshold = visibleAreaLength * 0.001f;
        if (swipeCurrVelocity != 0f)
        {
            dest += swipeCurrVelocity * Time.deltaTime * 20f;
            if (Mathf.Abs(swipeCurrVelocity) > threshold)
                swipeCurrVelocity = Mathf.Lerp(swipeCurrVelocity, 0f, Time.deltaTime * 2.5f);
            else
                swipeCurrVelocity = 0f;
        }
        else
        {
            isSwipeScrollingInProgress = false;
        }
        if (dest < 0f || dest > maxDest)
        {
            dest = Mathf.Clamp(dest, 0f, Mathf.Max(0f, maxDest));
            swipeCurrVelocity = 0f;
        }
        float newPercent = maxDest > 0f ? dest / maxDest : 0f;
        if (newPercent != percent)
        {
            percent = newPercent;
            SetContentPosition(dest);
            Scrolled();
        }
    }

    void ChangeLengths(float newContentLength, float newVisibleAreaLength)
    {
        float newValue = newContentLength - newVisibleAreaLength != 0f
            ? ((contentLength - visibleAreaLength) * percent) / (newContentLength - newVisibleAreaLength)
            : 0f;
        contentLength = newContentLength;
        visibleAreaLength = newVisibleAreaLength;
        float v = Mathf.Clamp(newValue, 0f, 1f);
        bool changed = v != percent;
        percent = v;
        SetContentPosition(Mathf.Max(0f, (contentLength - visibleAreaLength) * percent));
        if (changed)
            Scrolled();
    }

    void SetContentPosition(float y)
    {
        if (contentContainer == null)
            return;
        Vector3 p = contentContainer.transform.localPosition;
        contentContainer.transform.localPosition = new Vector3(p.x, y, p.z);
    }

    void Scrolled()
    {
        if (OnScroll != null) OnScroll(this);
        if (sendMessageTarget != null && !string.IsNullOrEmpty(SendMessageOnScrollMethodName))
            sendMessageTarget.SendMessage(SendMessageOnScrollMethodName, this, SendMessageOptions.RequireReceiver);
    }
}

public class tk2dUITextInput : MonoBehaviour
{
    string text = string.Empty;

    public string Text
    {
        get { return text; }
        set { text = value ?? string.Empty; }
    }
}
