/*
 * Holds the game's fixed identity and version constants, plus the static references through which
 * behaviours and managers reach each other; AdminBehavior.Awake fills several of them. It also
 * keeps the shared savegame, pause and cloud-load flags, and small helpers for logging, bundle
 * ids, JSON field lookup, integer dates and URL schemes.
 */
using Norvitia;
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Globals
{
    /// <summary>
    /// Compared with OnlineOptions.forceUpdateVersion; a forced value at or above this one prompts
    /// an upgrade and then quits.
    /// </summary>
    public const int VERSIONCODE = 44;
    public const string VERSION = "2.3.6";

    public const string GAMEID = "sudokuepic2";
    public const string ANDROIDID = "com.norvitia.android.sudokuepic2";
    public const string AMAZON_UNDERGROUNDID = "com.norvitia.android.sudokuepic2.underground";
    public const string IOSID = "com.norvitia.ios.sudokuepic";
    public const string MACID = "com.norvitia.mac.sudokuepic";
    public const string MACAPPSTORECATEGORY = "public.app-category.board-games";
    public const string MACAPPSTOREMINOSVERSION = "10.8";
    public const string OSXMINOSVERSION = "10.8";

    public const string GAMENAME = "Sudoku Epic";
    public const string COMPANY = "Norvitia Games";
    public const string BUYLINK = "http://www.puzzle-studio.example/sudokuepic/";
    public const string MAGICVALUE = "58";
    public const string GID = "15928172";

    public const string NORVITIA_ACC_URL = "https://accounts-service.example/api/Accounts";

    public const string UPDATE_MESSAGE = "^cFF0FNew in this version:^cFFFF\n\nAccount system: Synchronize your progress and stats between devices.";
    public const string UPDATE_MESSAGE_FREE = "^cFF0FNew in this version:^cFFFF\n\nAccount system: Synchronize your progress and stats between devices.";
    /// <summary>
    /// Written to savegame.shownUpdateMessage once the update message has been handled. Changing
    /// this value makes the message eligible to show again.
    /// </summary>
    public const string UPDATE_VERSION = "d";

    public const float StandardHeight = 960.0f;
    public const float StandardWidth = 640.0f;
    public const string TK2DSYSTEM_1X = "1x";
    public const string TK2DSYSTEM_2X = "2x";
    public const string SCENE_MAIN = "Scene Main";
    public const string SCENE_LOADER = "Scene Load";

    public static AdminBehavior adminBehavior;
    public static GameBehavior gameBehavior;
    public static MessageBoxBehaviour messageBoxBehavior;
    public static PopupMessageBehaviour popupMessageBehavior;
    public static MenuAdminBehavior menuAdminBehavior;
    public static LoadAdminBehavior loadAdminBehavior;
    public static NorvitiaSaveManager saveManager;
    public static GoalBehavior goalBehavior;
    public static DailyManager dailyManager;
    public static NorvitiaAccountsBehavior norvitiaAccountsBehavior;

    public static Vector3 POSITION_COMPLETELY_HIDDEN = new Vector3(-5000.0f, -5000.0f, 0.0f);
    public static int UNITY_LAYER_GUI = 8;

    /// <summary>
    /// Created eagerly, so it exists before the save manager loads data into it.
    /// </summary>
    public static Savegame savegame = new Savegame();

    public static bool gamePaused = false;

    private static int _uniqueGameObjectID = 0;
    /// <summary>
    /// Each read returns the current counter in parentheses with a leading space and then advances
    /// it, giving ' (0)', then ' (1)', and so on.
    /// </summary>
    public static string uniqueGameObjectID { get { return " (" + _uniqueGameObjectID++ + ")"; } }

    //- Cached Menus -//
    public static MenuMain              menuMain;
    public static MenuGameplay          menuGameplay;
    public static MenuSettings          menuSettings;
    public static MenuSelectMode        menuSelectMode;
    public static MenuSelectPack        menuSelectPack;
    public static MenuSelectLevel       menuSelectLevel;
    public static MenuHelpSelectMode    menuHelpSelectMode;
    public static MenuHelpGameplay      menuHelpGameplay;
    public static MenuGoals             menuGoals;
    public static MenuConnect           menuConnect;
    public static MenuCredits           menuCredits;
    public static MenuUpgrade           menuUpgrade;
    public static MenuNorvitiaAccounts menuNorvitiaAccounts;
    //-------------------------//

    public static TextManager textManager;
    public static LanguageManager languageManager;
    public static NorvitiaPlatform norvitiaPlatform = null;

    public static bool HasRunInit = false;

    /// <summary>
    /// Set to request a cloud load. AdminBehavior.Awake performs the load after the local one and
    /// resets the flag.
    /// </summary>
    public static bool ScheduledCloudLoad = false;

    public static void Log(object obj)
    {
        // Prefixes each message with Time.time, the seconds since startup.
        Debug.Log(Time.time + " - " + obj);
    }

    /// <summary>
    /// Picks the store identifier for the running platform; platforms without their own constant
    /// build it from "com.norvitia." plus a suffix.
    /// </summary>
    public static string GetBundleIdentifier()
    {
        // Amazon shares the Google Play id. PC, the standalone types and any type without its own
        // case fall to default and get 'pc.sudokuepic2' appended to this prefix.
        string id = "com.norvitia.";

        switch (NorvitiaPlatform.platformType)
        {
            case NorvitiaPlatform.PlatformType.iOS:
                id = IOSID;
                break;
            case NorvitiaPlatform.PlatformType.GooglePlay:
            case NorvitiaPlatform.PlatformType.Amazon:
                id = ANDROIDID;
                break;
            case NorvitiaPlatform.PlatformType.WebPlayer:
                id += "web.sudokuepic2";
                break;
            case NorvitiaPlatform.PlatformType.PC:
            case NorvitiaPlatform.PlatformType.StandaloneLinux:
            case NorvitiaPlatform.PlatformType.StandaloneWindows64:
            default:
                id += "pc.sudokuepic2";
                break;
            case NorvitiaPlatform.PlatformType.MacAppStore:
                id = MACID;
                break;
            case NorvitiaPlatform.PlatformType.AmazonUnderground:
                id = AMAZON_UNDERGROUNDID;
                break;
            case NorvitiaPlatform.PlatformType.WindowsUniversal:
                id += "windowsuniversal.sudokuepic2";
                break;
        }

        return id;
    }

    #region Helper methods
    /// <summary>
    /// Splits on both slash kinds and drops empty pieces, so 'a/b\c.png' and 'a/b/c.png/' both give
    /// 'c.png'. Empty input gives an empty string.
    /// </summary>
    public static string ExtractWwwFilename(string url)
    {
        string[] parts = url.Split(new string[] { "\\", "/" }, StringSplitOptions.RemoveEmptyEntries);

        return parts == null || (parts != null && parts.Length == 0) ? string.Empty : parts[parts.GetUpperBound(0)];
    }

    /// <summary>
    /// Returns string.Empty in these cases: either input is empty, parsing fails, the root is not a
    /// JSON object (the failed cast is caught), or getString falls back to the empty default passed
    /// to it.
    /// </summary>
    public static string GetMiniJsonField(string field, string json)
    {
        if (string.IsNullOrEmpty(json)) { return string.Empty; }
        if (string.IsNullOrEmpty(field)) { return string.Empty; }

        try
        {
            Dictionary<string, object> dict = (Dictionary<string, object>)MiniJSON.jsonDecode(json);
            return dict.getString(field, string.Empty);
        }
        catch (Exception)
        {

        }

        return string.Empty;
    }

    /// <summary>
    /// The root field's value is itself a JSON string that is decoded a second time. For example,
    /// root 'data' holding the string '{"id":"7"}' yields '7' for field 'id'. An empty or missing
    /// root value, or any parse failure, gives string.Empty.
    /// </summary>
    public static string GetMiniJsonFieldWithinAnotherJson(string rootField, string field, string json)
    {
        if (string.IsNullOrEmpty(json)) { return string.Empty; }
        if (string.IsNullOrEmpty(field)) { return string.Empty; }
        if (string.IsNullOrEmpty(rootField)) { return string.Empty; }

        try
        {
            Dictionary<string, object> dict = (Dictionary<string, object>)MiniJSON.jsonDecode(json);
            var token = dict.getString(rootField, string.Empty);

            if (!string.IsNullOrEmpty(token))
            {
                Dictionary<string, object> rdict = (Dictionary<string, object>)MiniJSON.jsonDecode(token);
                return rdict.getString(field, string.Empty);
            }
        }
        catch (Exception)
        {

        }

        return string.Empty;
    }

    /// <summary>
    /// Converts the mouse to world space through the tk2d camera. customZ is the distance from the
    /// camera, and adminBehavior must already be set.
    /// </summary>
    public static Vector3 GetMousePosition(float customZ = 0)
    {
        return adminBehavior.tkCamera.GetComponent<Camera>().ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, customZ));
    }

    public static int GetTodaysDateAsInt()
    {
        // Packs the local date as yyyymmdd; for example, month 3, day 7 of year Y gives Y*10000 +
        // 307.
        return (System.DateTime.Now.Year * 10000) + (System.DateTime.Now.Month * 100) + System.DateTime.Now.Day;
    }

    /// <summary>
    /// Decodes only eight-digit values, by splitting them as yyyymmdd. Out-of-range input, or
    /// digits that form no real date such as month 13, returns the current time instead.
    /// </summary>
    public static System.DateTime GetIntDateAsDateTime(int date)
    {
        if (date < 10000000 || date > 99999999)
        {
            return System.DateTime.Now;
        }

        System.DateTime result = System.DateTime.Now;

        try
        {
            result = new System.DateTime(date / 10000, (date / 100) % 100, date % 100);
        }
        catch (Exception)
        { }

        return result;
    }

    /// <summary>
    /// Minutes elapsed since a fixed epoch, as a float; the seconds version below uses the same
    /// epoch.
    /// </summary>
    public static float GetDateTimeNowAsMinutes()
    {
        return (float)(System.DateTime.Now - new DateTime(2014, 1, 1)).TotalMinutes;
    }

    public static float GetDateTimeNowAsSecs()
    {
        return (float)(System.DateTime.Now - new DateTime(2014, 1, 1)).TotalSeconds;
    }

    /// <summary>
    /// Mac App Store builds turn https into http, and every other platform turns http into https.
    /// Replace changes every occurrence, and null or empty input is returned unchanged.
    /// </summary>
    public static string GetHttpsUrl(string url)
    {
        string result = url;

        if (string.IsNullOrEmpty(url))
        {
            return url;
        }

        if (NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.MacAppStore)
        {
            if (result.Contains("https://"))
            {
                result = result.Replace("https://", "http://");
            }
        }
        else
        {
            if (result.Contains("http://"))
            {
                result = result.Replace("http://", "https://");
            }
        }

        return result;
    }
    #endregion
}
