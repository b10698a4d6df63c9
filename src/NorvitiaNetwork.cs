/*
 * Scene singleton that survives scene loads and handles the rating prompt, plus two remote text
 * downloads: a feed made of bracketed sections and a file of key=value lines. CheckFeed and
 * CheckCode each build a URL from the platform type and purchase state, stop every running
 * coroutine, and start DownloadFile together with a wait coroutine. DownloadFile stores its
 * request in the shared downloadingFile field, which the wait coroutine polls once a second before
 * passing the text to a parser. The feed parser passes the options section to OnlineOptions, may
 * announce an update, notifies adminBehavior and, after enough checks, forwards the ad sections;
 * the code parser may unlock the purchase or set the score.
 */
using Norvitia;
using System.Collections;
using UnityEngine;

public class NorvitiaNetwork : MonoBehaviour
{
    // URLs
    public const string ASKRATE_URL_IOS = "itms-apps://itunes.apple.com/app/idYOUR_IOS_APP_ID?action=write-review";
    public const string ASKRATE_URL_AMAZON = "http://www.amazon.com/gp/mas/dl/android?p=com.norvitia.android.sudokuepic2";
    public const string ASKRATE_URL_AMAZON_UNDERGROUND = "http://www.amazon.com/gp/mas/dl/android?p=com.norvitia.android.sudokuepic2.underground";
    public const string ASKRATE_URL_ANDROID = "market://details?id=com.norvitia.android.sudokuepic2";
    public const string ASKRATE_URL_MACAPPSTORE = "macappstore://itunes.apple.com/us/app/sudoku-epic/idYOUR_MAC_APP_ID?ls=1&mt=12";
    public const string ASKRATE_URL_WINDOWSUNIVERSAL = "http://www.studio.example/sudokuepic/";
    /// <summary>
    /// Number of AskRate calls, counted in the savegame, after which the rating prompt may appear.
    /// </summary>
    public const int ASKRATE_COUNT = 6;

    public const string FEED_URL_SUFFIX = "sudokuepic";
    public const string FEED_URL_PREFIX = "https://cdn.studio.example/app/feed/sudokuepic/";

    /// <summary>
    /// Number of feed parses, counted in PlayerPrefs, after which ad sections are forwarded.
    /// </summary>
    public const int ADSCHECK_COUNT = 6;

    public const string KEY_ADSCHECKUSAGE = "FeedAdsCheckUsage";
    
    static NorvitiaNetwork s_Instance = null;
    /// <summary>
    /// Looks up the scene object on first access and caches it; outside the editor a missing object
    /// simply yields null.
    /// </summary>
    public static NorvitiaNetwork Instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = FindObjectOfType(typeof(NorvitiaNetwork)) as NorvitiaNetwork;
                if (s_Instance == null && Application.isEditor)
                    Debug.LogError("Could not locate a NorvitiaNetwork object. You have to have exactly one NorvitiaNetwork in the scene.");
            }

            return s_Instance;
        }
    }

    /// <summary>
    /// Holds the one request in flight; CheckFeed and CheckCode share it, which is why each one
    /// stops all coroutines before starting its own pair.
    /// </summary>
    WWW downloadingFile;
    /// <summary>
    /// Starts one hour in the past so the first CheckFeed passes the throttle: created at 10:00, it
    /// holds 09:00, and a call at 10:00 gives a span of 60 minutes, which is not under 60.
    /// </summary>
    System.DateTime lastCheckTime = System.DateTime.Now.Subtract(new System.TimeSpan(1, 0, 0));

    public void Awake()
    {
        // make it so gameloop doesn't get destroyed on new level
        DontDestroyOnLoad(this.gameObject);
    }

    /// <summary>
    /// The ask count in the savegame goes up on every call while rateShow is set, even when
    /// showMessage is false. The prompt therefore opens on the first call with showMessage once the
    /// count reaches 6 and the online option showrating equals 1.
    /// </summary>
    public void AskRate(bool showMessage)
    {
        // There is no store
        if (!NorvitiaPlatform.IsRateBuild())
        {
            return;
        }

        if (Globals.savegame.rateShow == true)
        {
            Globals.savegame.rateAskCount = Globals.savegame.rateAskCount + 1;
            if ( Globals.savegame.rateAskCount >= ASKRATE_COUNT && OnlineOptions.showrating == 1 && showMessage)
            {
                // Stopping by name first keeps at most one pending prompt when AskRate is called
                // again within the short delay.
                StopCoroutine("ThreadShowMessageBox");
                StartCoroutine("ThreadShowMessageBox");
            }
        }
    }

    IEnumerator ThreadShowMessageBox()
    {
        yield return new WaitForSeconds(0.1f);
        Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.RATE, string.Empty, string.Empty, string.Empty, null, null);
    }

    /// <summary>
    /// Platforms without a case, such as PC or Web, get an empty string.
    /// </summary>
    public string GetUrlRateReview()
    {
        string url = string.Empty;
        switch (NorvitiaPlatform.platformType)
        {
            case NorvitiaPlatform.PlatformType.iOS:
                url = ASKRATE_URL_IOS;
                break;
            case NorvitiaPlatform.PlatformType.Amazon:
                url = ASKRATE_URL_AMAZON;
                break;
            case NorvitiaPlatform.PlatformType.AmazonUnderground:
                url = ASKRATE_URL_AMAZON_UNDERGROUND;
                break;
            case NorvitiaPlatform.PlatformType.GooglePlay:
                url = ASKRATE_URL_ANDROID;
                break;
            case NorvitiaPlatform.PlatformType.WindowsUniversal:
                url = ASKRATE_URL_WINDOWSUNIVERSAL;
                break;
            case NorvitiaPlatform.PlatformType.MacAppStore:
                url = ASKRATE_URL_MACAPPSTORE;
                break;
            default:
                break;
        }
        return url;
    }

    private string GetUrlCheckFeed()
    {
        string url = string.Empty;
        string platform = string.Empty;
        switch (NorvitiaPlatform.platformType)
        {
            case NorvitiaPlatform.PlatformType.Amazon:
                platform = "amazon_";
                break;
            case NorvitiaPlatform.PlatformType.AmazonUnderground:
                platform = "amazon_";
                break;
            case NorvitiaPlatform.PlatformType.GooglePlay:
                platform = "android_";
                break;
            case NorvitiaPlatform.PlatformType.iOS:
                platform = "ios_";
                break;
            case NorvitiaPlatform.PlatformType.MacAppStore:
                platform = "macappstore_";
                break;
            case NorvitiaPlatform.PlatformType.WindowsUniversal:
                platform = "windowsuniversal_";
                break;
            case NorvitiaPlatform.PlatformType.PC:
                platform = "desktop_";
                break;
            default:
                break;
        }
        // For example, a Google Play build whose savegame has rast set asks for the prefix
        // followed by "android_full_feed.txt"; an unmatched platform asks for plain "feed.txt".
        url = FEED_URL_PREFIX + platform + (Globals.savegame.rast ? "full_" : string.Empty) + "feed.txt";
        return url;
    }

    private string GetUrlCheckCode()
    {
        string url = string.Empty;
        string platform = string.Empty;
        switch (NorvitiaPlatform.platformType)
        {
            case NorvitiaPlatform.PlatformType.Amazon:
                platform = "amazon_";
                break;
            case NorvitiaPlatform.PlatformType.AmazonUnderground:
                platform = "amazon_";
                break;
            case NorvitiaPlatform.PlatformType.GooglePlay:
                platform = "android_";
                break;
            case NorvitiaPlatform.PlatformType.iOS:
                platform = "ios_";
                break;
            case NorvitiaPlatform.PlatformType.MacAppStore:
                platform = "macappstore_";
                break;
            case NorvitiaPlatform.PlatformType.WindowsUniversal:
                platform = "windowsuniversal_";
                break;
            case NorvitiaPlatform.PlatformType.PC:
                platform = "desktop_";
                break;
            default:
                break;
        }
        // Built the same way as the feed URL but ends in "code.txt", so the two files differ only
        // by name.
        url = FEED_URL_PREFIX + platform + (Globals.savegame.rast ? "full_" : string.Empty) + "code.txt";
        return url;
    }

    /// <summary>
    /// Check the requirements for the feed and checks for the product
    /// </summary>
    public void CheckFeed()
    {
        if (NorvitiaPlatform.IsPortalBuild())
        {
            return;
        }

        if (!NorvitiaPlatform.HasNorvitiaFeed())
        {
            return;
        }

        // Do not check more than once per hour
        System.TimeSpan timeSpan = System.DateTime.Now.Subtract(lastCheckTime);
        // Limits feed downloads to one per 60 minutes measured from the last accepted call;
        // CheckCode has no such limit.
        if (timeSpan.TotalMinutes < 60)
        {
            return;
        }
        lastCheckTime = System.DateTime.Now;

        string url = GetUrlCheckFeed();
        if (!string.IsNullOrEmpty(url))
        {
            // Stopping all coroutines also cancels any download or wait pair already running, as
            // well as a pending rating prompt.
            StopAllCoroutines();
            // StartCoroutine runs DownloadFile up to its first yield straight away, so
            // downloadingFile is already set when the wait coroutine first checks it.
            StartCoroutine(DownloadFile(url));
            StartCoroutine(WaitForDownloadFeed());
        }
    }

    public void CheckCode()
    {
        if (NorvitiaPlatform.IsPortalBuild())
        {
            return;
        }

        if (!NorvitiaPlatform.HasNorvitiaCode())
        {
            return;
        }

        string url = GetUrlCheckCode();
        if (!string.IsNullOrEmpty(url))
        {
            StopAllCoroutines();
            StartCoroutine(DownloadFile(url));
            StartCoroutine(WaitForDownloadCode());
        }
    }

    IEnumerator DownloadFile(string file)
    {
        // The file path is passed through Globals.GetHttpsUrl before the request is created.
        downloadingFile = new WWW(Globals.GetHttpsUrl(file));
        yield return downloadingFile;
    }

    IEnumerator WaitForDownloadFeed()
    {
        bool finished = false;
        while (!finished)
        {
            if (downloadingFile != null)
            {
                // Polls once per second; the field is checked again after the wait because another
                // check may have replaced or cleared it.
                yield return new WaitForSeconds(1);
                if (downloadingFile != null)
                {
                    if (downloadingFile.isDone)
                    {
                        string error = downloadingFile.error;
                        // On a download error the text becomes empty and the error check below
                        // skips parsing, so a failed download changes nothing.
                        string text = string.IsNullOrEmpty(error) ? downloadingFile.text : string.Empty;
                        finished = true;
                        downloadingFile = null;
                        if (error == null)
                        {
                            if (text != null)
                            {
                                // A body that contains "internal server error" in any letter case
                                // is treated as a failure and ignored.
                                if (text.ToLower().Contains("internal server error") == false)
                                {
                                    ProcessTextFile(text);
                                }
                            }
                        }

                    }
                }
            }
        }
    }

    IEnumerator WaitForDownloadCode()
    {
        bool finished = false;
        while (!finished)
        {
            if (downloadingFile != null)
            {
                // Same polling as the feed wait, except that the body goes to the key=value
                // parser.
                yield return new WaitForSeconds(1);

                if (downloadingFile != null)
                {
                    if (downloadingFile.isDone)
                    {
                        string error = downloadingFile.error;
                        string text = string.IsNullOrEmpty(error) ? downloadingFile.text : string.Empty;
                        finished = true;
                        downloadingFile = null;
                        if (error == null)
                        {
                            if (text != null)
                            {
                                if (text.ToLower().Contains("internal server error") == false)
                                {
                                    ProcessTextFileCode(text);
                                }
                            }

                        }

                    }
                }

            }
        }
    }

    void ProcessTextFile(string fileContents)
    {
        if (fileContents != string.Empty)
        {
            // Converts CRLF and lone CR to LF so that splitting on "\n" gives one entry per line.
            fileContents = fileContents.Replace("\n\n", "\n");
            fileContents = fileContents.Replace("\r\n", "\n");
            fileContents = fileContents.Replace("\r", "\n");
            string[] lines = fileContents.Split(new string[] {"\n"}, System.StringSplitOptions.None);

            string line = string.Empty;
            string brace = string.Empty;
            string braceContents = string.Empty;
            string interstitialString = string.Empty;
            string bannerString = string.Empty;
            string optionsString = string.Empty;
            int i = 0;
            // The first line is skipped as a header, and each later line that starts with "["
            // opens a section whose lines are collected up to the next "[" line. For example,
            // header, "[options]", "a=1", "b=2", "[banner]", "x" gives options "a=1\nb=2" and
            // banner "x".
            while (i <= lines.GetUpperBound(0))
            {
                if (i == 0)
                {
                    i++;
                }
                else
                {
                    brace = lines[i];
                    i++;
                    if (brace.StartsWith("["))
                    {
                        if (i <= lines.GetUpperBound(0))
                        {
                            line = lines[i];
                            braceContents = string.Empty;
                            // Stopping on a "[" line leaves i pointing at it, so the outer loop
                            // reads that line as the next section header.
                            while (!line.StartsWith("["))
                            {
                                if (braceContents != string.Empty)
                                {
                                    braceContents = braceContents + "\n";
                                }
                                braceContents = braceContents + line;
                                i++;
                                if (i > lines.GetUpperBound(0))
                                {
                                    line = string.Empty;
                                    break;
                                }
                                line = lines[i];
                            }
                        }
                    }
                    // Trims trailing line breaks so that a blank line before the next header does
                    // not end up in the section text.
                    while (braceContents.EndsWith("\r") || braceContents.EndsWith("\n"))
                    {
                        braceContents = braceContents.Remove(braceContents.Length - 1);
                    }
                    // Headers match by a substring in any letter case, so "[Banner Ads]" fills
                    // bannerString, and if one section name appears twice, the later section wins.
                    if (brace.ToLower().Contains("interstitial"))
                    {
                        interstitialString = braceContents;
                    }
                    if (brace.ToLower().Contains("banner"))
                    {
                        bannerString = braceContents;
                    }
                    if (brace.ToLower().Contains("options"))
                    {
                        optionsString = braceContents;
                    }
                }
            }

            if (!string.IsNullOrEmpty(optionsString))
            {
                OnlineOptions.ProcessText(optionsString);
            }

            // OnlineOptions
            if (OnlineOptions.updatecheck > 1)
            {
                if (OnlineOptions.updatecheck > Globals.VERSIONCODE)
                {
                    if (Globals.savegame.lastUpdateCheck != OnlineOptions.updatecheck)
                    {
                        Globals.savegame.lastUpdateCheck = OnlineOptions.updatecheck;

                        Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("MESSAGE NEW UPDATE"), Globals.textManager.GetText("OK"), "", null, null);
                    }
                }
            }
            // Sent after the options are applied, whether or not an options section was present.
            Globals.adminBehavior.SendMessage("OnOnlineOptionsReturn", true);
           
            // Check to display ads

            int checkUsage = PlayerPrefs.GetInt(KEY_ADSCHECKUSAGE);
            // PlayerPrefs.GetInt returns 0 for a missing key, so the count starts at 1 on the
            // first parse and is stored again on every parse.
            checkUsage++;
            SetAdCheckUsage(checkUsage);
            
            // Ad sections are forwarded only from the sixth counted parse onward and only once the
            // player has completed more than 12 puzzles.
            if (checkUsage >= ADSCHECK_COUNT)
            {
                if (Globals.savegame.numPuzzlesCompleted > 12)
                {
                    if (!string.IsNullOrEmpty(interstitialString))
                    {
                        Globals.adminBehavior.norvitiaInterstitial.ProcessTextFile(interstitialString);
                    }
                    if (!string.IsNullOrEmpty(bannerString))
                    {
                        Globals.adminBehavior.norvitiaBanner.ProcessTextFile(bannerString);
                    }
                }
            }

        }
    }


    public void SetAdCheckUsage(int checkUsage)
    {
        PlayerPrefs.SetInt(KEY_ADSCHECKUSAGE, checkUsage);
    }

    private void ProcessTextFileCode(string fileContents)
    {
        if (fileContents != string.Empty)
        {
            fileContents = fileContents.Replace("\n\n", "\n");
            fileContents = fileContents.Replace("\r\n", "\n");
            fileContents = fileContents.Replace("\r", "\n");
            string[] lines = fileContents.Split(new string[] {"\n"}, System.StringSplitOptions.None);

            string line = string.Empty;
            bool didSet = false;
            // Each line is split on "=" and needs at least two parts; keys compare in any letter
            // case, and only the text between the first and second "=" is used as the value.
            for (int i = 0; i <= lines.GetUpperBound(0); i++)
            {
                line = lines[i];
                string[] parts = line.Split(new string[]{ "=" }, System.StringSplitOptions.None);
                if (parts.GetUpperBound(0) >= 1)
                {
                    // A "rast=true" line calls UnlockPurchase; any other value for rast is
                    // ignored.
                    if (parts[0].ToLower() == "rast" && parts[1].ToLower() == "true")
                    {
                        Globals.adminBehavior.UnlockPurchase();
                        didSet = true;
                    }
                    else if (parts[0].ToLower() == "stars")
                    {
                        // A "stars=N" line sets the score through kTools.TryParseInt, with the
                        // current score passed as the second argument.
                        Globals.savegame.score = kTools.TryParseInt(parts[1], Globals.savegame.score);
                        didSet = true;
                    }
                }
            }
            // A single "Updated!" message is shown if at least one recognized line was applied.
            if (didSet)
            {
                Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, "Updated!", Globals.textManager.GetText("OK"), "", null, null);
            }
        }
    }
}
