/// <summary>
/// Static game settings; switching auto markup from on to off clears every markup through
/// gameBehavior before storing the value, and other changes just store it.
/// </summary>
public class GameOptions
{
    public static bool markupModeOn = false;
    private static bool _enableAutoMarkup = false;
    public static bool enableAutoMarkup
    {
        get
        {
            return _enableAutoMarkup;
        }
        set
        {
            if (!value && _enableAutoMarkup)
                Globals.gameBehavior.ClearAllMarkups();
                
            _enableAutoMarkup = value;
        }
    }
    public static bool allowManualMarkup = true;
}
