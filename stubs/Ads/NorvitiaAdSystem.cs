// Stand-in for the game's ad system (interstitials and banners through the ad networks): no ad
// is shown; every call is recorded, in order, in a public list the host can print.
using System.Collections.Generic;

public class NorvitiaAdSystem
{
    static NorvitiaAdSystem instance;

    public static readonly List<string> Calls = new List<string>();

    public static NorvitiaAdSystem Instance
    {
        get
        {
            if (instance == null)
                instance = new NorvitiaAdSystem();
            return instance;
        }
    }

    public void ShowInterstitial()
    {
        Calls.Add("ShowInterstitial");
    }

    public void PreloadInterstitial()
    {
        Calls.Add("PreloadInterstitial");
    }

    public void ShowBannerAd(bool allow, bool force = false)
    {
        Calls.Add("ShowBannerAd(" + (allow ? "true" : "false") + ", " + (force ? "true" : "false") + ")");
    }

    public void HideBannerAd()
    {
        Calls.Add("HideBannerAd");
    }

    public void ShowInterstitialIronsource(bool show)
    {
        Calls.Add("ShowInterstitialIronsource(" + (show ? "true" : "false") + ")");
    }

    public void ShowInterstitialAdmob(bool show)
    {
        Calls.Add("ShowInterstitialAdmob(" + (show ? "true" : "false") + ")");
    }
}
