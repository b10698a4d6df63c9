using UnityEngine;

/// <summary>
/// A button that shows a busy indicator while a request runs.
/// </summary>
public class ProgressButton : MonoBehaviour
{
    public GameObject indicator;
    /// <summary>
    /// The button's own label and sprite, hidden while in progress when asked to.
    /// </summary>
    public GameObject content;

    /// <summary>
    /// Shows the indicator; hideContent also hides the button's content.
    /// </summary>
    public void StartProgress(bool hideContent)
    {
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
    /// Shows the content again; the indicator stays until DisableIndicator.
    /// </summary>
    public void StopProgress()
    {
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
}
