/*
 * Runs the game's top-level lifecycle. Awake publishes this object and the message boxes into
 * Globals, builds the platform, save, language and text services, loads the local save (and a
 * cloud save when one is scheduled), then sets up notifications and the update message. Start
 * hooks the account callbacks, spawns the platform prefab and fades in from black. DelayedStartup
 * then clears the first-launch flag and either resumes a saved puzzle or opens the main menu. The
 * resume choice travels through savegame.resumeGameMode, which is written on pause and quit and
 * read at startup: 100000 means the daily challenge, -1 means nothing, and any other value is a
 * SudokuType.
 */
using DG.Tweening;
using Norvitia;
using Prime31;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AdminBehavior : NorvitiaMonoBehaviour
{
    public tk2dCamera tkCamera;
    public Camera GameCamera;
    public MessageBoxBehaviour the_messageBoxBehavior;
    public PopupMessageBehaviour popupMessageBehavior;
    public GameObject SceneObject;
    public tk2dSpriteCollectionData spriteCollectionMain;

    public tk2dTiledSprite spriteFadeFromBlack;

    public Transform transNorvitiaInterstitial;
    public Transform transNorvitiaBanner;
    public NorvitiaAdInterstitial norvitiaInterstitial;
    public NorvitiaAdBanner norvitiaBanner;
    public GameObject goNorvitiaDemoBanner;
    public tk2dTextMesh textDemoBannerDescription;

    public tk2dSlicedSprite spriteBackground;
    public tk2dSlicedSprite spriteBackgroundGradient;

    public ABTestObjectBehavior abTesting;

    public Transform prefabPlatformGooglePlay;
    public Transform prefabPlatformIOS;
    public Transform prefabPlatformDesktop;
    public Transform prefabPlatformMac;
    public Transform prefabPlatformAmazon;
    public Transform prefabPlatformWindowsUniversal;
    public Transform prefabLoadAdmin;

    public bool isConnectedToServer { get; set; }

    /// <summary>
    /// Screen size seen on the previous frame. It stays zero until the first Update, so
    /// UpdateResize does not treat the initial size as a resize.
    /// </summary>
    private int lastScreenWidth, lastScreenHeight;

    /// <summary>
    /// Order matters here. Globals.adminBehavior is set first so later calls can reach it. The
    /// local save loads before the optional cloud load and before anything reads savegame. The text
    /// manager is refreshed before ProcessNotifications and ProcessNewsMessage fetch strings from
    /// it.
    /// </summary>
    private void Awake()
    {
        Globals.adminBehavior = this;

        Globals.messageBoxBehavior = the_messageBoxBehavior;
        Globals.popupMessageBehavior = popupMessageBehavior;

        Globals.norvitiaPlatform = new NorvitiaPlatform();
        Globals.norvitiaPlatform.SetGameResolutionScale(tkCamera.GetComponent<Camera>(), tkCamera);

        Globals.dailyManager = new DailyManager();

        DG.Tweening.DOTween.Init(true, true, DG.Tweening.LogBehaviour.ErrorsOnly);  // DoTweenPro & tk2d

        tk2dUIManager.KxCheckForModification();

        Globals.saveManager = new NorvitiaSaveManager();
        Globals.saveManager.Load(NorvitiaSave.SaveType.Local);

        // A cloud load requested through Globals.ScheduledCloudLoad runs after the local load, and
        // the flag is consumed so the load happens once.
        if (Globals.ScheduledCloudLoad)
        {
            Globals.saveManager.Load(NorvitiaSave.SaveType.Cloud);
            Globals.ScheduledCloudLoad = false;
        }

        Globals.languageManager = new LanguageManager();

        Globals.textManager = new TextManager();
        Globals.textManager.Refresh();

        // Purchased items are refreshed on every platform except AmazonUnderground.
        if (NorvitiaPlatform.platformType != NorvitiaPlatform.PlatformType.AmazonUnderground)
        {
            NorvitiaIapSystem.Instance.UpdatePurchasedItems();
        }

        NorvitiaNetwork.Instance.CheckFeed();

        if (NorvitiaAdSystem.Instance != null)
        {
            NorvitiaAdSystem.Instance.PreloadInterstitial();
        }

        ProcessNotifications();
        // Runs while savegame.firstLaunch is still true, because DelayedStartup clears it only
        // later. This keeps the update message off a first launch.
        ProcessNewsMessage();
    }

    void Start()
    {
        // Start runs after the scene's Awake calls, so Globals.norvitiaAccountsBehavior must
        // already be assigned. Its two fetch callbacks are routed to the handlers below.
        Globals.norvitiaAccountsBehavior.CallbackGameplayHasBeenFetched = CallbackForGameplaySaveFetched;
        Globals.norvitiaAccountsBehavior.CallbackBeforeGameplayHasBeenFetched = CallbackBeforeGameplayHasBeenFetched;

        SpawnPlatformBehavior();

        // firstLaunch is still set at this point, so the platform analytics event and the
        // test-group assignment happen only on a first launch, before DelayedStartup clears the
        // flag.
        if (Globals.savegame.firstLaunch)
        {
            AnalyticsLogEvent("NorvitiaPlatform", NorvitiaPlatform.platformType.ToString());
            Globals.savegame.SetTestGroup();
        }

        // The full-screen black sprite fades to transparent over 1.5 s after a 0.25 s delay, then
        // disables itself so it no longer covers the scene.
        spriteFadeFromBlack.color = Color.black;
        spriteFadeFromBlack.gameObject.SetActive(true);
        spriteFadeFromBlack.DOColor(new Color(0.0f, 0.0f, 0.0f, 0.0f), 1.5f).SetDelay(0.25f).SetAutoKill(true).OnComplete(() =>
        {
            spriteFadeFromBlack.gameObject.SetActive(false);
        });

        StartCoroutine(DelayedStartup());
    }

    /// <summary>
    /// Waits for two end-of-frame points so sizes from a resize have settled, then re-runs Setup on
    /// every registered GuiAnchor. Null entries are skipped and exceptions are swallowed, so one
    /// failing anchor does not stop the rest.
    /// </summary>
    IEnumerator LateStart(bool isStartup)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        foreach (GuiAnchor anchor in Globals.languageManager.listGuiAnchor)
        {
            try
            {
                if (anchor != null)
                {
                    anchor.Setup();
                }
            }
            catch
            {

            }
        }
    }

    /// <summary>
    /// Waits one frame plus 0.1 s, then re-applies the resolution scale with the game camera; Awake
    /// used the tk2d camera's own Camera. After that it initialises goals and saves before choosing
    /// the first menu.
    /// </summary>
    IEnumerator DelayedStartup()
    {
        yield return null;
        yield return new WaitForSeconds(0.1f);

        Globals.norvitiaPlatform.SetGameResolutionScale(GameCamera, tkCamera);

        // Captured before the flag is cleared, so StartOrResumeGame still receives whether this
        // was the first launch.
        bool wasFirstLaunch = Globals.savegame.firstLaunch;

        Globals.savegame.firstLaunch = false;

        Globals.goalBehavior.Init();
        Globals.saveManager.Save();

        StartOrResumeGame(wasFirstLaunch);
    }

    /// <summary>
    /// Values of -1 and above enter the resume check, and both of its outcomes reset resumeGameMode
    /// to -1. Values below -1 skip the check and fall through to the main menu. Any exception also
    /// falls through, after being sent to the crash log when a handler exists.
    /// </summary>
    private void StartOrResumeGame(bool wasFirstLaunch)
    {
        try
        {
            if (Globals.savegame.resumeGameMode >= -1)
            {
                bool foundResume = false;

                // 100000 marks a saved daily challenge. It resumes only when a daily game string
                // is stored, and it flags the puzzle setup as daily.
                if (Globals.savegame.resumeGameMode == 100000)
                {
                    if (Norvitia.kTools.IsValidString(Globals.savegame.currentDailyGame))
                    {
                        foundResume = true;
                        Globals.gameBehavior.puzzleSetup.isDailyChallenge = true;
                    }
                }
                else
                {
                    // Any other value is cast to a SudokuType and resumes only when that mode's
                    // saved game string is valid. For example, the Sudoku6x6 value needs
                    // current6x6Game.
                    PuzzleSetup.SudokuType resumeGameType = (PuzzleSetup.SudokuType)Globals.savegame.resumeGameMode;

                    if (resumeGameType == PuzzleSetup.SudokuType.Sudoku9x9 && Norvitia.kTools.IsValidString(Globals.savegame.currentClassicGame))
                    {
                        foundResume = true;
                    }
                    if (resumeGameType == PuzzleSetup.SudokuType.Sudoku6x6 && Norvitia.kTools.IsValidString(Globals.savegame.current6x6Game))
                    {
                        foundResume = true;
                    }
                    if (resumeGameType == PuzzleSetup.SudokuType.Wordoku && Norvitia.kTools.IsValidString(Globals.savegame.currentWordokuGame))
                    {
                        foundResume = true;
                    }
                    if (resumeGameType == PuzzleSetup.SudokuType.Killer && Norvitia.kTools.IsValidString(Globals.savegame.currentKillerGame))
                    {
                        foundResume = true;
                    }
                }

                if (foundResume)
                {
                    // For a non-daily resume, the stored mode becomes both the played mode and the
                    // puzzle type. A daily resume leaves the setup's type untouched.
                    if (Globals.gameBehavior.puzzleSetup.isDailyChallenge == false)
                    {
                        Globals.savegame.currentPlayedMode = Globals.savegame.resumeGameMode;
                        Globals.gameBehavior.puzzleSetup.sudokuType = (PuzzleSetup.SudokuType)Globals.savegame.currentPlayedMode;
                    }

                    // The load runs after a zero-second wait, on a later frame. If LoadGameplay
                    // fails, the main menu opens instead of gameplay.
                    StartCoroutine(Globals.adminBehavior.DelayedCoroutine(() =>
                    {
                        bool loadedGame = Globals.gameBehavior.LoadGameplay();

                        if (loadedGame == false)
                        {
                            Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.None, MenuAdminBehavior.MenuType.Main, 0.0f, true);
                        }
                        else
                        {
                            Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.None, MenuAdminBehavior.MenuType.Gameplay, 0.0f, false);
                        }
                    }, DelayedActionType.Seconds));

                    Globals.savegame.resumeGameMode = -1;
                    // Returning here skips the fallback main-menu transition scheduled at the end
                    // of the method.
                    return;
                }
                else
                {
                    Globals.savegame.resumeGameMode = -1;
                }
            }
        }
        catch (Exception e)
        {
            if (NorvitiaExceptionHandler.Instance != null)
            {
                NorvitiaExceptionHandler.Instance.CrashLog("Crashed on startup-resume game", e.ToString());
            }
        }

        // Reached when nothing was resumed, when the mode was below -1, or after a caught
        // exception.
        StartCoroutine(Globals.adminBehavior.DelayedCoroutine(() =>
        {
            Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.None, MenuAdminBehavior.MenuType.Main, 0.0f, true);
        }, DelayedActionType.Seconds));
    }

    /// <summary>
    /// Refreshes the upgrade button when rast is set, whatever the value of success. menuMain may
    /// not exist yet, hence the null check.
    /// </summary>
    public void CallbackForGameplaySaveFetched(bool success)
    {
        if (Globals.savegame.rast)
        {
            if (Globals.menuMain != null)
            {
                Globals.menuMain.SetUpgradeButton();
            }
        }
    }

    public void CallbackBeforeGameplayHasBeenFetched()
    {
    }

    /// <summary>
    /// Instantiates the prefab for the current platform and keeps it alive across scene loads.
    /// Amazon and AmazonUnderground share one prefab, and platform types not listed spawn nothing.
    /// </summary>
    public void SpawnPlatformBehavior()
    {
        GameObject platformObject = null;

        switch (NorvitiaPlatform.platformType)
        {
            case NorvitiaPlatform.PlatformType.iOS:
                {
                    platformObject = Instantiate(prefabPlatformIOS).gameObject;
                    break;
                }
            case NorvitiaPlatform.PlatformType.GooglePlay:
                {
                    platformObject = Instantiate(prefabPlatformGooglePlay).gameObject;
                    break;
                }
            case NorvitiaPlatform.PlatformType.PC:
                {
                    platformObject = Instantiate(prefabPlatformDesktop).gameObject;
                    break;
                }
            case NorvitiaPlatform.PlatformType.Amazon:
            case NorvitiaPlatform.PlatformType.AmazonUnderground:
                {
                    platformObject = Instantiate(prefabPlatformAmazon).gameObject;
                    break;
                }
            case NorvitiaPlatform.PlatformType.MacAppStore:
                {
                    platformObject = Instantiate(prefabPlatformMac).gameObject;
                    break;
                }
            case NorvitiaPlatform.PlatformType.WindowsUniversal:
                {
                    platformObject = Instantiate(prefabPlatformWindowsUniversal).gameObject;
                    break;
                }
        }

        if (platformObject != null)
        {
            DontDestroyOnLoad(platformObject);
        }
    }

    private void ButtonNorvitiaDemoBanner()
    {
        Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.Upgrade);
    }

    /// <summary>
    /// Replaces the reminder notifications. The ids stored in the savegame are cancelled, then all
    /// pending notifications are cancelled. Three new ones are scheduled 7, 10 and 14 days from a
    /// base time, and their ids are stored for the next run.
    /// </summary>
    private void ProcessNotifications()
    {
        DateTime dtNotif = DateTime.Now;

        // Outside 10:00–22:59 the base time moves to 11:00 of the current day. For example, if the
        // game is launched at 08:00, the first reminder fires in 7 days plus 3 hours.
        if (dtNotif.Hour < 10 || dtNotif.Hour > 22)
        {
            dtNotif = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 11, 0, 0, DateTime.Now.Kind);
        }

        TimeSpan span = dtNotif.AddDays(7).Subtract(DateTime.Now);
        TimeSpan span10 = dtNotif.AddDays(10).Subtract(DateTime.Now);
        TimeSpan span14 = dtNotif.AddDays(14).Subtract(DateTime.Now);

        if (Globals.savegame.androidWeeklyNotificationId != -1)
        {
            EtceteraAndroid.cancelNotification(Globals.savegame.androidWeeklyNotificationId);
        }

        if (Globals.savegame.androidWeeklyNotificationId10 != -1)
        {
            EtceteraAndroid.cancelNotification(Globals.savegame.androidWeeklyNotificationId10);
        }

        if (Globals.savegame.androidWeeklyNotificationId14 != -1)
        {
            EtceteraAndroid.cancelNotification(Globals.savegame.androidWeeklyNotificationId14);
        }

        EtceteraAndroid.cancelAllNotifications();

        // '#' in the text is replaced by the game name. The same configuration object is reused
        // for all three notifications; only secondsFromNow changes between them.
        string message = Globals.textManager.GetText("notification weekly", string.Empty).Replace("#", Globals.GAMENAME);
        AndroidNotificationConfiguration notifs = new AndroidNotificationConfiguration((long)span.TotalSeconds, Globals.GAMENAME, message, message);

        notifs.extraData = "notification weekly";
        notifs.sound = false;
        notifs.vibrate = false;
        notifs.smallIcon = "notification_small_icon";
        notifs.largeIcon = "notification_large_icon";

        notifs.secondsFromNow = (long)span.TotalSeconds;
        notifs.requestCode = -1;
        Globals.savegame.androidWeeklyNotificationId = EtceteraAndroid.scheduleNotification(notifs);

        notifs.secondsFromNow = (long)span10.TotalSeconds;
        notifs.requestCode = -1;
        Globals.savegame.androidWeeklyNotificationId10 = EtceteraAndroid.scheduleNotification(notifs);

        notifs.secondsFromNow = (long)span14.TotalSeconds;
        notifs.requestCode = -1;
        Globals.savegame.androidWeeklyNotificationId14 = EtceteraAndroid.scheduleNotification(notifs);
    }

    /// <summary>
    /// Shows the update message at most once per UPDATE_VERSION, and only when the platform has one
    /// and this is not a first launch. rast picks the paid or free text. The version is marked as
    /// shown in every case, so a first launch also suppresses the message for that version.
    /// </summary>
    private void ProcessNewsMessage()
    {
        if (NorvitiaPlatform.HasUpdateMessage())
        {
            if (Globals.savegame.firstLaunch == false)
            {
                if (Globals.savegame.shownUpdateMessage != Globals.UPDATE_VERSION)
                {
                    string updateMessage = Globals.savegame.rast ? Globals.UPDATE_MESSAGE : Globals.UPDATE_MESSAGE_FREE;

                    if (kTools.IsValidString(updateMessage, 5))
                    {
                        Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, updateMessage, Globals.textManager.GetText("OK"));
                    }
                }
            }
        }

        Globals.savegame.shownUpdateMessage = Globals.UPDATE_VERSION;
    }

    # region Utility
    /// <summary>
    /// Escape, which is also the Android back key, goes to the menu admin's back handling. The Menu
    /// key is handled only when Escape was not released in the same frame.
    /// </summary>
    private void UpdateKeys()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            Globals.menuAdminBehavior.BackButtonPressed();
        }
        else if (Input.GetKeyUp(KeyCode.Menu))
        {
            Globals.menuAdminBehavior.MenuButtonPressed();
        }
    }

    /// <summary>
    /// Sends one event with a single 'Parameter' entry to both Flurry and Unity Analytics, building
    /// a separate dictionary for each call.
    /// </summary>
    public void AnalyticsLogEvent(string name, string parameter)
    {
        FlurryAnalyticsLogEventWithParameters(name, new Dictionary<string, object> { { "Parameter", parameter } });
        UnityAnalyticsLogEventWithParameters(name, new Dictionary<string, object> { { "Parameter", parameter } });
    }

    public void AnalyticsLogEventWithParameters(string eventName, Dictionary<string, object> eventParameters)
    {
        FlurryAnalyticsLogEventWithParameters(eventName, eventParameters);
        UnityAnalyticsLogEventWithParameters(eventName, eventParameters);
    }

    /// <summary>
    /// Flurry takes string values, so each value is converted with Convert.ToString. Any exception
    /// is swallowed, so analytics never interrupts the caller.
    /// </summary>
    private void FlurryAnalyticsLogEventWithParameters(string eventName, Dictionary<string, object> eventParameters)
    {
        try
        {
            Dictionary<string, string> stringParams = new Dictionary<string, string>();

            foreach (var data in eventParameters)
            {
                stringParams.Add(data.Key, Convert.ToString(data.Value));
            }

            FlurryAnalytics.logEvent(eventName, stringParams);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// A non-Ok result from CustomEvent is only logged, and thrown exceptions are swallowed.
    /// </summary>
    private void UnityAnalyticsLogEventWithParameters(string eventName, Dictionary<string, object> eventParameters)
    {
        try
        {
            UnityEngine.Analytics.AnalyticsResult result = UnityEngine.Analytics.Analytics.CustomEvent(eventName, eventParameters);
            if (result != UnityEngine.Analytics.AnalyticsResult.Ok)
            {
                Globals.Log("Unity Analytics Failed: " + result);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Applies a completed purchase. It resets the ad check usage, sets rast, writes both the save
    /// manager and PlayerPrefs, hides the banner and refreshes the upgrade button. Each dependency
    /// is null-checked, so this can run even when some services are absent.
    /// </summary>
    public void UnlockPurchase()
    {
        if (NorvitiaNetwork.Instance != null)
        {
            NorvitiaNetwork.Instance.SetAdCheckUsage(0);
        }

        if (Globals.savegame != null)
        {
            Globals.savegame.rast = true;
        }
        if (Globals.saveManager != null)
        {
            Globals.saveManager.Save();
        }
        PlayerPrefs.Save();

        if (NorvitiaAdSystem.Instance != null)
        {
            NorvitiaAdSystem.Instance.HideBannerAd();
        }

        if (Globals.menuMain != null)
        {
            Globals.menuMain.SetUpgradeButton();
        }
    }

    /// <summary>
    /// Runs in this order every frame: keys, window resolution, then resize detection.
    /// </summary>
    void Update()
    {
        UpdateKeys();
        UpdateWindowResolution();
        UpdateResize();
    }

    public void UpdateWindowResolution()
    {
    }

    /// <summary>
    /// Recomputes the screen variation before the resolution scale, then rescales the background
    /// and both board stretch helpers. LateStart is started by name, so the name-based
    /// StopCoroutine can cancel a still-pending re-anchor before a new one begins.
    /// </summary>
    public void ResizedWindow()
    {
        Globals.norvitiaPlatform.SetScreenVariation();
        Globals.norvitiaPlatform.SetGameResolutionScale(GameCamera, tkCamera);
        Globals.menuAdminBehavior.ScaleBackground();

        Globals.gameBehavior.helperBoardStretch6.SetupSize();
        Globals.gameBehavior.helperBoardStretch9.SetupSize();

        StopCoroutine("LateStart");
        StartCoroutine("LateStart", false);

        Globals.Log("Resized window. " + GameCamera.pixelWidth + "x" + GameCamera.pixelHeight);
    }
	
    private void UpdateResize()
    {
        // For example, a change from 1280x720 to 720x1280 calls ResizedWindow once. The first
        // frame only records the size.
        if (lastScreenWidth > 0 && (lastScreenWidth != Screen.width || lastScreenHeight != Screen.height))
        {
            ResizedWindow();
        }
        lastScreenWidth = Screen.width;
        lastScreenHeight = Screen.height;
    }

    private void OnOnlineOptionsReturn(bool success)
    {
        // A forced version at or above VERSIONCODE (44) shows a message box whose OK quits the
        // app. A forced version of 44 triggers it; 43 does not.
        if (OnlineOptions.forceUpdateVersion >= Globals.VERSIONCODE)
        {
            Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("MUST UPGRADE GAME"), Globals.textManager.GetText("OK"), string.Empty, OnMustUpgradeGameOK, null, false);
        }
    }

    private void OnMustUpgradeGameOK(MessageBoxBehaviour.MSGBOX_RESULT result)
    {
        Application.Quit();
    }

    void OnApplicationQuit()
    {
        // On quit, and only when a save exists, an unfinished gameplay session is saved and
        // encoded into resumeGameMode: 100000 for the daily challenge, otherwise its SudokuType.
        // Any other state sets the mode to -1 before the save.
        if (Globals.savegame != null && Globals.savegame.hasSavegame == true)
        {
            if (Globals.menuAdminBehavior.currentMenu == MenuAdminBehavior.MenuType.Gameplay && Globals.gameBehavior.puzzleIsWon == false)
            {
                Globals.gameBehavior.SaveGameplay();

                if (Globals.gameBehavior.puzzleSetup.isDailyChallenge)
                {
                    Globals.savegame.resumeGameMode = 100000;
                }
                else
                {
                    Globals.savegame.resumeGameMode = (int)Globals.gameBehavior.puzzleSetup.sudokuType;
                }
            }
            else
            {
                Globals.savegame.resumeGameMode = -1;
            }

            Globals.saveManager.Save();
        }
    }

    public void QuitApplication()
    {
    }

    /// <summary>
    /// On resume, fetches the server save for account holders and checks the feed. On pause, clears
    /// the connection flag and records the resume state the same way OnApplicationQuit does.
    /// </summary>
    private void OnApplicationPause(bool becamePaused)
    {
        if (becamePaused == false)
        {
            // resumed
            if (Globals.norvitiaAccountsBehavior.hasAccount)
            {
                Globals.norvitiaAccountsBehavior.ServerGetSave();
            }
            NorvitiaNetwork.Instance.CheckFeed();
        }
        else if (becamePaused == true)
        {
            // went into background/paused
            isConnectedToServer = false;

            if (Globals.menuAdminBehavior.currentMenu == MenuAdminBehavior.MenuType.Gameplay && Globals.gameBehavior.puzzleIsWon == false)
            {
                Globals.gameBehavior.SaveGameplay();

                if (Globals.gameBehavior.puzzleSetup.isDailyChallenge)
                {
                    Globals.savegame.resumeGameMode = 100000;
                }
                else
                {
                    Globals.savegame.resumeGameMode = (int)Globals.gameBehavior.puzzleSetup.sudokuType;
                }
            }
            else
            {
                Globals.savegame.resumeGameMode = -1;
            }

            // Time.time counts from startup, so a pause within the first five seconds leaves the
            // save unwritten.
            if (Time.time > 5.0f)
            {
                if (Globals.saveManager != null)
                {
                    Globals.saveManager.Save();
                }
            }
        }
    }

    public enum DelayedActionType { Seconds, EndOfFrame, OneFrame }

    /// <summary>
    /// Waits according to theType: the given seconds, one frame, or until end of frame. It then
    /// runs theAction if it is not null. seconds is read only for the Seconds type.
    /// </summary>
    public IEnumerator DelayedCoroutine(System.Action theAction, AdminBehavior.DelayedActionType theType, float seconds = 0.0f)
    {
        switch (theType)
        {
            case AdminBehavior.DelayedActionType.Seconds: { yield return new WaitForSeconds(seconds); break; }
            case AdminBehavior.DelayedActionType.OneFrame: { yield return 0; break; }
            case AdminBehavior.DelayedActionType.EndOfFrame: { yield return new WaitForEndOfFrame(); break; }
        }

        if (theAction != null)
        {
            theAction();
        }
    }
    #endregion
}
