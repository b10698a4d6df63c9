// Stand-in for 2D Toolkit's UI controls: clickable item, toggle button, scrollable area and text
// input. No touch handling of their own: the host presses them with SimulateClick, and a scroll
// area coasts by its swipe velocity on Update.
using System;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
    public GameObject sendMessageTarget;
    public string SendMessageOnClickMethodName = string.Empty;

    public event Action<tk2dUIItem> OnDownUIItem;
    public event Action<tk2dUIItem> OnClickUIItem;
    public event Action<tk2dUIItem> OnReleaseUIItem;

    /// <summary>A full press on the item: down, click (event, then the message), release.</summary>
    public void SimulateClick()
    {
        if (OnDownUIItem != null) OnDownUIItem(this);
        if (OnClickUIItem != null) OnClickUIItem(this);
        if (sendMessageTarget != null && !string.IsNullOrEmpty(SendMessageOnClickMethodName))
            sendMessageTarget.SendMessage(SendMessageOnClickMethodName, this, SendMessageOptions.RequireReceiver);
        if (OnReleaseUIItem != null) OnReleaseUIItem(this);
    }
}

public class tk2dUIToggleButton : MonoBehaviour
{
    public GameObject sendMessageTarget;
    public string SendMessageOnToggleMethodName = string.Empty;

    /// <summary>Setting it sends no message (as in tk2d).</summary>
    public bool IsOn { get; set; } = true;

    /// <summary>A click: flips IsOn, then sends SendMessageOnToggleMethodName.</summary>
    public void SimulateClick()
    {
        IsOn = !IsOn;
        if (sendMessageTarget != null && !string.IsNullOrEmpty(SendMessageOnToggleMethodName))
            sendMessageTarget.SendMessage(SendMessageOnToggleMethodName, this, SendMessageOptions.RequireReceiver);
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

    /// <summary>Release: if a swipe is in progress the content coasts by swipeCurrVelocity (hundredths of the content a second,
    /// slowing to a stop after about a third of a second's worth).</summary>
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
            dest += swipeCurrVelocity * Time.deltaTime * contentLength / 100f;
            if (Mathf.Abs(swipeCurrVelocity) > threshold)
                swipeCurrVelocity = Mathf.Lerp(swipeCurrVelocity, 0f, Time.deltaTime * 3.14f);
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
