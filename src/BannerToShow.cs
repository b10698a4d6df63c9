/// <summary>
/// A queued "goal reached" banner; readyToShow is set when the banner before it has left.
/// </summary>
public class BannerToShow
{
    public string text;
    public string reward;
    public bool readyToShow;
}
