using UnityEngine;

/// <summary>
/// A button that shows a turning busy indicator while a request runs.
/// </summary>
public class ProgressButton : MonoBehaviour
{
    public GameObject indicator;
    /// <summary>
    /// The button's own label and sprite, hidden while in progress when asked to.
    /// </summary>
    public GameObject content;
    public float degreesPerSecond = 360f;

    private bool inProgress;

    /// <summary>
    /// Shows the indicator and starts turning it; hideContent also hides the button's content.
    /// </summary>
    public void StartProgress(bool hideContent)
    {
        inProgress = true;
        if (indicator != null)
        {
            indicator.SetActive(true);
        }
        if (content != null && hideContent)
        {
            content.SetActive(false);
        }
    }

    /// <summary>
    /// Stops turning and shows the content again; the indicator stays until DisableIndicator.
    /// </summary>
    public void StopProgress()
    {
        inProgress = false;
        if (content != null)
        {
            content.SetActive(true);
        }
    }

    public void DisableIndicator()
    {
        if (indicator != null)
        {
            indicator.SetActive(false);
        }
    }

    private void Update()
    {
        if (inProgress && indicator != null)
        {
            indicator.transform.Rotate(new Vector3(0f, 0f, -degreesPerSecond * Time.deltaTime));
        }
    }
}
