using UnityEngine;

/// <summary>
/// What the running build is: its store, its screen against the 640x960 design, its licence limits
/// and its frame rate.
/// </summary>
public class NorvitiaPlatform
{
    public enum PlatformType
    {
        iOS,
        GooglePlay,
        Amazon,
        AmazonUnderground,
        WebPlayer,
        Web,
        PC,
        StandaloneLinux,
        StandaloneWindows64,
        MacAppStore,
        WindowsUniversal
    }

    public enum ScreenVariation
    {
        Normal,
        iPad,
        iPadRetina,
        LessThan2_3
    }

    /// <summary>
    /// Read from the engine on every call, so it is valid before any instance exists.
    /// </summary>
    public static PlatformType platformType
    {
        get
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android: return PlatformType.GooglePlay;
                case RuntimePlatform.IPhonePlayer: return PlatformType.iOS;
                case RuntimePlatform.OSXPlayer: return PlatformType.MacAppStore;
                case RuntimePlatform.WebGLPlayer: return PlatformType.Web;
                default: return PlatformType.PC;
            }
        }
    }

    public ScreenVariation screenVariation { get; private set; }
    public float ScreenWidth { get; private set; }
    public float ScreenHeight { get; private set; }
    public float OriginalScreenWidth { get { return Globals.StandardWidth; } }
    public float OriginalScreenHeight { get { return Globals.StandardHeight; } }
    public float ScreenExtendsWidth { get; private set; }
    public float ScreenExtendsHeight { get; private set; }

    /// <summary>
    /// Global level indices run 100 per pack from 0. Free play is pack 1 only (indices 0 to 99);
    /// premium is packs 1 to 18 (indices 0 to 1799). The level limits are the last playable index.
    /// </summary>
    public int highestFreePack { get { return 1; } }
    public int highestPremiumPack { get { return 18; } }
    public int highestFreeLevel { get { return highestFreePack * 100 - 1; } }
    public int highestPremiumLevel { get { return highestPremiumPack * 100 - 1; } }

    public NorvitiaPlatform()
    {
        SetScreenVariation();
        NorvitiaIapSystem.Instance.Setup(this);
    }

    #region Builds
    public static bool IsDesktopBuild()
    {
        return platformType == PlatformType.PC || platformType == PlatformType.StandaloneLinux || platformType == PlatformType.StandaloneWindows64;
    }

    /// <summary>
    /// Builds sold through a store that has a review page.
    /// </summary>
    public static bool IsRateBuild()
    {
        switch (platformType)
        {
            case PlatformType.iOS:
            case PlatformType.GooglePlay:
            case PlatformType.Amazon:
            case PlatformType.AmazonUnderground:
            case PlatformType.MacAppStore:
            case PlatformType.WindowsUniversal:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Builds hosted on a web portal, which has no feed or code of its own.
    /// </summary>
    public static bool IsPortalBuild()
    {
        return platformType == PlatformType.Web || platformType == PlatformType.WebPlayer;
    }

    public static bool HasNorvitiaFeed()
    {
        return !IsPortalBuild();
    }

    public static bool HasNorvitiaCode()
    {
        return !IsPortalBuild();
    }

    public static bool HasUpdateMessage()
    {
        return !IsPortalBuild();
    }

    /// <summary>
    /// True on the Mac App Store build running OS X 10.4 to 10.7.
    /// </summary>
    public static bool HasBelowMountainLion()
    {
        if (platformType != PlatformType.MacAppStore)
        {
            return false;
        }
        string os = SystemInfo.operatingSystem;
        return os.Contains("Mac OS X 10.4") || os.Contains("Mac OS X 10.5") || os.Contains("Mac OS X 10.6") || os.Contains("Mac OS X 10.7");
    }
    #endregion

    #region Screen
    /// <summary>
    /// iPad sizes only count on iOS; any screen wider than the 2:3 design is height-limited.
    /// </summary>
    public void SetScreenVariation()
    {
        float width = Screen.width;
        float height = Screen.height;

        if (platformType == PlatformType.iOS && width == 768f && height == 1024f)
        {
            screenVariation = ScreenVariation.iPad;
        }
        else if (platformType == PlatformType.iOS && width == 1536f && height == 2048f)
        {
            screenVariation = ScreenVariation.iPadRetina;
        }
        else if (width * Globals.StandardHeight > height * Globals.StandardWidth)
        {
            screenVariation = ScreenVariation.LessThan2_3;
        }
        else
        {
            screenVariation = ScreenVariation.Normal;
        }
    }

    /// <summary>
    /// Screen sizes are real pixels; the extents are the world area the tk2d camera shows. Without
    /// a tk2d camera the design is fitted to the screen: by height on height-limited screens, by
    /// width otherwise.
    /// </summary>
    public void SetGameResolutionScale(Camera cam, tk2dCamera tkCam)
    {
        ScreenWidth = (cam != null) ? cam.pixelWidth : Screen.width;
        ScreenHeight = (cam != null) ? cam.pixelHeight : Screen.height;

        ScreenExtendsWidth = tkCam.ScreenExtents.width;
        ScreenExtendsHeight = tkCam.ScreenExtents.height;
    }

    public void SetLowerFramerate()
    {
        Application.targetFrameRate = 30;
    }

    public void SetHigherFramerate()
    {
        Application.targetFrameRate = 60;
    }
    #endregion

    /// <summary>
    /// The purchase unlocks premium; it is stored in the save.
    /// </summary>
    public bool IsPremiumVersion()
    {
        return Globals.savegame.rast;
    }

    public bool IsInternetAvailable()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }

    /// <summary>
    /// Returns the text of Resources/path.txt as stored (line ends kept), or null when there is no
    /// such file.
    /// </summary>
    public string ReadFile(string path)
    {
        TextAsset asset = Resources.Load(path, typeof(TextAsset)) as TextAsset;
        return (asset != null) ? asset.text : null;
    }
}
