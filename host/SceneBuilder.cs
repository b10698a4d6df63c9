// The game's two scenes, built as the engine would load them from the absent scene files: every object
// the scripts read, with the game's own components, each named after the field it fills. Null public
// object fields of the game's components are filled by reflection with new child objects; typed
// prefabs, arrays, pools, buttons and where an object sits or starts hidden are set by hand below.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PathologicalGames;
using UnityEngine;

public static class SceneBuilder
{
    public const string SceneLoad = "Scene Load";
    public const string SceneMain = "Scene Main";

    public static void Register()
    {
        EngineHost.RegisterScene(SceneLoad, BuildLoad);
        EngineHost.RegisterScene(SceneMain, BuildMain);
    }

    #region Where objects sit, what they carry, what starts hidden

    /// <summary>"Type.field" that is the component's own object: a message box is its own panel, so that while hidden its
    /// Update does not answer Return and Escape; the combinations window is its own background (Drag moves from it).</summary>
    static readonly HashSet<string> Self = new HashSet<string> { "MessageBoxBehaviour.transMessageBox", "CombinationWindowBehavior.spriteBackground" };

    /// <summary>"Type.field" → the field of the same component whose object holds it (default: the component's own object).</summary>
    static readonly Dictionary<string, string> Under = Map(
        "MessageBoxBehaviour: transBlackBack transContents > transMessageBox; spriteBlackBack > transBlackBack; " +
        "textMessage GoButtonConfirm GoButtonCancel GoButtonOK GoRate GoTextInput > transContents; LabelButtonConfirm > GoButtonConfirm; " +
        "LabelButtonCancel > GoButtonCancel; LabelButtonOK > GoButtonOK; LabelMessageRate > GoRate; TextInput LabelTextCursor > GoTextInput",
        "PopupMessageBehaviour: LabelMessage SpriteIcon TransformIcon > transPanel",
        "GoalBehavior: textBannerDescription > transBannersToShow",
        "AdminBehavior: textDemoBannerDescription > goNorvitiaDemoBanner",
        "NorvitiaAdInterstitial: LabelMessage > TransformWindow",
        "GameBehavior: transCellSelectionHor1 transCellSelectionHor2 transCellSelectionVer1 transCellSelectionVer2 > transCellSelection; " +
        "spriteCellSelectionHor1 > transCellSelectionHor1; spriteCellSelectionHor2 > transCellSelectionHor2; " +
        "spriteCellSelectionVer1 > transCellSelectionVer1; spriteCellSelectionVer2 > transCellSelectionVer2",
        "MenuGameplay: textMenuPuzzleInfo textBestTime goButtonShowWordoku > transIngamePopupMenu; " +
        "textMenuGameplay toggleAutoNotes textToggleAutoNotes goAutoNotesCheck spriteButtonGetHint > transIngameGameplayMenu; " +
        "transPuzzleWonMessageContents spriteWinBackgroundBlack > transPuzzleWonMessage; spriteStar1 spriteStar2 spriteStar1_2 spriteStar2_2 " +
        "textHeading textWinTime spriteButtonNextLevel spriteButtonReplayLevel spriteButtonMainMenu > transPuzzleWonMessageContents",
        "MenuSelectMode: goCheckClassic goCheckMini goCheckWordoku goCheckKiller > transComboMode; transButtonEasiest transButtonEasier " +
        "transButtonMedium transButtonHarder transButtonHardest > transComboDiff; goCheckEasiest > transButtonEasiest; " +
        "goCheckEasier > transButtonEasier; goCheckMedium > transButtonMedium; goCheckHarder > transButtonHarder; goCheckHardest > transButtonHardest",
        "MenuSettings: toggleGameCenter > GoGameCenter",
        "MenuUpgrade: goButtonUpgrade goBenefit1 > goUpgradeVersion",
        "NorvitiaAccountsBehavior: contentRegister contentLogin contentManage subcontentConfirmChoice subcontentDeleteAccount goRefreshButton " +
        "goForceSaveButton transUpdatePopup spriteBackgroundWaiting progress > contentMainWindow; inputRegisterEmail goTextAlreadyHaveAccount > contentRegister; " +
        "inputLoginEmail inputLoginPassword subcontentRetrievePwd > contentLogin; inputRetrievePwdEmail > subcontentRetrievePwd; " +
        "textAccountEmail > contentManage; textConfirmYes textConfirmNo textConfirmQuestion > subcontentConfirmChoice; textUpdatePopup > transUpdatePopup");

    /// <summary>"Type.field" objects that start inactive, as in the scene (the code shows them when needed).</summary>
    static readonly HashSet<string> Hidden = new HashSet<string>(Map(
        "AdminBehavior: spriteFadeFromBlack goNorvitiaDemoBanner > x",
        "MessageBoxBehaviour: transMessageBox GoRate GoTextInput GoButtonConfirm GoButtonCancel GoButtonOK > x",
        "PopupMessageBehaviour: transPanel > x",
        "GoalBehavior: transBannersToShow > x",
        "GameBehavior: transCellSelection > x",
        "MenuAdminBehavior: MainMenu Gameplay Settings SelectMode SelectPack SelectLevel HelpSelectMode HelpGameplay Goals Connect Credits " +
        "Upgrade NorvitiaAccounts transBackButton spriteDarkBackground > x",
        "MenuGameplay: transIngamePopupMenu transIngameGameplayMenu transPuzzleWonMessage spriteIngamePopupMenuDarkenedBackground " +
        "spriteStar1 spriteStar2 spriteStar1_2 spriteStar2_2 > x",
        "MenuSelectMode: transComboMode transComboDiff spriteComboBlackBack goCheckClassic goCheckMini goCheckWordoku goCheckKiller " +
        "goCheckEasiest goCheckEasier goCheckMedium goCheckHarder goCheckHardest > x",
        "MenuSelectPack: goBasicPacks goPremiumPacks > x",
        "MenuUpgrade: goWebVersion goUnderground goButtonRestore transButtonCode > x",
        "MenuGoals: goButtonGamecenter > x",
        "MenuSettings: GoGameCenter > x",
        "NorvitiaAccountsBehavior: contentRegister contentLogin contentManage subcontentRetrievePwd subcontentConfirmChoice " +
        "subcontentDeleteAccount goRefreshButton goForceSaveButton transUpdatePopup spriteBackgroundWaiting > x",
        "NorvitiaAdInterstitial: SpriteBlackBackground > x",
        "NumberButton: goIcon > x",
        "ProgressButton: indicator > x").Keys);

    /// <summary>"Type.field" (Transform or prefab fields) → the components its object carries.</summary>
    static readonly Dictionary<string, Type[]> Carries = new Dictionary<string, Type[]>
    {
        ["MenuAdminBehavior.MainMenu"] = new[] { typeof(MenuMain) },
        ["MenuAdminBehavior.Gameplay"] = new[] { typeof(MenuGameplay) },
        ["MenuAdminBehavior.Settings"] = new[] { typeof(MenuSettings) },
        ["MenuAdminBehavior.SelectMode"] = new[] { typeof(MenuSelectMode) },
        ["MenuAdminBehavior.SelectPack"] = new[] { typeof(MenuSelectPack) },
        ["MenuAdminBehavior.SelectLevel"] = new[] { typeof(MenuSelectLevel) },
        ["MenuAdminBehavior.HelpSelectMode"] = new[] { typeof(MenuHelpSelectMode) },
        ["MenuAdminBehavior.HelpGameplay"] = new[] { typeof(MenuHelpGameplay) },
        ["MenuAdminBehavior.Goals"] = new[] { typeof(MenuGoals) },
        ["MenuAdminBehavior.Connect"] = new[] { typeof(MenuConnect) },
        ["MenuAdminBehavior.Credits"] = new[] { typeof(MenuCredits) },
        ["MenuAdminBehavior.Upgrade"] = new[] { typeof(MenuUpgrade) },
        ["MenuAdminBehavior.NorvitiaAccounts"] = new[] { typeof(MenuNorvitiaAccounts) },
        ["GameBehavior.prefabNumber"] = new[] { typeof(tk2dTextMesh) },
        ["GameBehavior.prefabMarkup"] = new[] { typeof(tk2dTextMesh) },
        ["GameBehavior.prefabKillerSum"] = new[] { typeof(KillerSumBehavior) },
        ["HelperBoardStretch.prefabKillerTile"] = new[] { typeof(tk2dSprite) },
        ["MenuSelectLevel.prefabLevelItem"] = new[] { typeof(SelectLevelItem), typeof(tk2dUIItem) },
        ["MenuGoals.prefabGoalItem"] = new[] { typeof(GoalItem) },
        ["MenuGameplay.prefabCombinationWindow"] = new[] { typeof(CombinationWindowBehavior), typeof(BoxCollider) },
        ["AdminBehavior.prefabPlatformIOS"] = new[] { typeof(NorvitiaiCloudEvents) },
        ["AdminBehavior.prefabPlatformMac"] = new[] { typeof(NorvitiaiCloudEvents) },
    };

    /// <summary>The buttons each component answers (tk2d items sending it a message): "Method" is a new child named after
    /// the method, "Method@field" the item on that field's object, "Method>field" a new child under that field's object.</summary>
    static readonly Dictionary<string, string> ButtonsOf = new Dictionary<string, string>
    {
        ["MenuAdminBehavior"] = "OnBackButtonPressedGeneral@transBackButton",
        ["AdminBehavior"] = "ButtonNorvitiaDemoBanner@goNorvitiaDemoBanner",
        ["MessageBoxBehaviour"] = "ButtonConfirm@GoButtonConfirm ButtonCancel@GoButtonCancel ButtonConfirm@GoButtonOK ButtonRateYes>GoRate " +
                                  "ButtonRateMaybe>GoRate ButtonRateNo>GoRate ButtonClickedOutsideButtons@transBlackBack",
        ["NorvitiaAdInterstitial"] = "ButtonInterstitialYes>TransformWindow ButtonInterstitialNo>TransformWindow ButtonInterstitialMaybeLater>TransformWindow",
        ["MenuMain"] = "ButtonPlay ButtonHelp ButtonSettings ButtonUpgrade@goButtonUpgrade ButtonMoreGames",
        ["MenuGameplay"] = "ButtonUndo@spriteButtonUndo ButtonNotes@spriteButtonNotes ButtonMenu ButtonGameplayMenu ButtonHelp " +
                           "ButtonCloseIngamePopupMenu>transIngamePopupMenu ButtonBackToMenu>transIngamePopupMenu ButtonRestart>transIngamePopupMenu " +
                           "ButtonSkip>transIngamePopupMenu ButtonSettings>transIngamePopupMenu ButtonHelpFromMenu>transIngamePopupMenu " +
                           "ButtonShowWordokuWord@goButtonShowWordoku ButtonGetHint@spriteButtonGetHint ButtonFillNotesOnce>transIngameGameplayMenu " +
                           "ButtonClearAllNotes>transIngameGameplayMenu ButtonGoals>transIngameGameplayMenu ButtonCloseIngameGameplayMenu>transIngameGameplayMenu " +
                           "ButtonWonNextLevel@spriteButtonNextLevel ButtonWonReplayLevel@spriteButtonReplayLevel ButtonWonMainMenu@spriteButtonMainMenu " +
                           "ButtonGoals>transPuzzleWonMessageContents ButtonSettings>transPuzzleWonMessageContents",
        ["MenuSettings"] = "ButtonBack ButtonPrevLanguage ButtonNextLanguage ButtonPrevColor ButtonNextColor ButtonNorvitiaAccounts@transNorvitiaAccountsButton",
        ["MenuSelectMode"] = "ButtonBack ButtonComboGameMode ButtonComboDifficulty ButtonStartGame ButtonSeeAllPuzzles ButtonDailyChallenge " +
                             "ButtonClassic>transComboMode ButtonMini>transComboMode ButtonWordoku>transComboMode ButtonKiller>transComboMode " +
                             "ButtonDiffEasiest@transButtonEasiest ButtonDiffEasier@transButtonEasier ButtonDiffMedium@transButtonMedium " +
                             "ButtonDiffHarder@transButtonHarder ButtonDiffHardest@transButtonHardest",
        ["MenuSelectLevel"] = "ButtonBack",
        ["MenuHelpSelectMode"] = "ButtonBack ButtonHowToPlay ButtonCredits ButtonConnect",
        ["MenuHelpGameplay"] = "ButtonBack ButtonKillerHelp@transKillerButton ButtonOnlineHelp@transOnlineButton",
        ["MenuGoals"] = "ButtonBack ButtonGamecenter@goButtonGamecenter",
        ["MenuConnect"] = "ButtonBack ButtonMoreGames ButtonNewsletter ButtonFacebook ButtonWebsite",
        ["MenuCredits"] = "ButtonBack ButtonCode@textTitle",
        ["MenuUpgrade"] = "ButtonBack ButtonUpgrade@goButtonUpgrade ButtonRestore@goButtonRestore ButtonCode@transButtonCode",
        ["NorvitiaAccountsBehavior"] = "ButtonRegister>contentRegister ButtonAlreadyHaveAccount@goTextAlreadyHaveAccount ButtonSubmitLogin>contentLogin " +
                                       "ButtonRetrievePwd>contentLogin ButtonSubmitRetrievePwd>subcontentRetrievePwd ButtonCancelResendPwd>subcontentRetrievePwd " +
                                       "ButtonDeleteAccount>contentManage ButtonResetProgress>contentManage ButtonHelp>contentMainWindow " +
                                       "ButtonForceSave@goForceSaveButton ButtonRefresh@goRefreshButton ButtonConfirmChoiceYes@textConfirmYes " +
                                       "ButtonConfirmChoiceNo@textConfirmNo ButtonDeleteAccount_Delete>subcontentDeleteAccount " +
                                       "ButtonDeleteAccount_Remove>subcontentDeleteAccount ButtonDeleteAccount_Cancel>subcontentDeleteAccount",
    };

    /// <summary>"Type: a b > p; c > q" lines to a "Type.a" → "p" map.</summary>
    static Dictionary<string, string> Map(params string[] lines)
    {
        // A later line naming the same "Type.field" overwrites the earlier holder.
        var map = new Dictionary<string, string>();
        foreach (string line in lines)
        {
            // The type is everything before the first colon, so each line must start with "Type:".
            string type = line.Substring(0, line.IndexOf(':'));
            foreach (string part in line.Substring(type.Length + 1).Split(';'))
            {
                // Every part must contain '>' or sides[1] throws; the hidden list gives each part
                // a dummy "x" holder and keeps only the keys.
                string[] sides = part.Split('>');
                // Field names are split on spaces with empty entries dropped, so double spaces at
                // the joins of the concatenated strings do no harm.
                foreach (string f in sides[0].Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    map[type + "." + f] = sides[1].Trim();
            }
        }
        return map;
    }

    #endregion

    #region Scenes

    /// <summary>"Scene Load": the loader (LoadAdminBehavior) and the services that live on across scenes.</summary>
    public static void BuildLoad()
    {
        GameObject cam = Obj(null, "CameraGame");
        cam.tag = "MainCamera";
        var camera = cam.AddComponent<Camera>();
        var tkCamera = cam.AddComponent<tk2dCamera>();
        var load = Obj(null, "LoadAdminBehavior").AddComponent<LoadAdminBehavior>();
        load.CameraGame = camera;
        load.tk2dCameraGame = tkCamera;
        Obj(null, "NorvitiaNetwork").AddComponent<NorvitiaNetwork>();
        Obj(null, "NorvitiaExceptionHandler").AddComponent<NorvitiaExceptionHandler>();
    }

    /// <summary>"Scene Main": admin, game, goals, accounts, the pools and the menus. Creation order is Awake order.</summary>
    public static void BuildMain()
    {
        GameObject cam = Obj(null, "GameCamera");
        cam.tag = "MainCamera";
        var camera = cam.AddComponent<Camera>();
        var tkCamera = cam.AddComponent<tk2dCamera>();

        var admin = Obj(null, "AdminBehavior").AddComponent<AdminBehavior>();
        admin.tkCamera = tkCamera;
        admin.GameCamera = camera;
        // The admin's scene object is its own object.
        admin.SceneObject = admin.gameObject;
        admin.norvitiaInterstitial = Obj(admin.transform, "norvitiaInterstitial").AddComponent<NorvitiaAdInterstitial>();
        // Set before Fill(admin), so Make finds this field non-null and keeps this hidden object.
        admin.transNorvitiaInterstitial = Obj(admin.norvitiaInterstitial.transform, "transNorvitiaInterstitial", false).transform;
        admin.norvitiaInterstitial.MaterialInterstitialAd = new Material();
        // The interstitial's own null fields are created under the hidden
        // transNorvitiaInterstitial, so the whole window starts hidden with it.
        Fill(admin.norvitiaInterstitial, admin.transNorvitiaInterstitial);
        admin.norvitiaBanner = Obj(admin.transform, "norvitiaBanner").AddComponent<NorvitiaAdBanner>();
        admin.transNorvitiaBanner = Obj(admin.norvitiaBanner.transform, "transNorvitiaBanner", false).transform;
        admin.norvitiaBanner.MaterialBannerAd = new Material();
        // The banner's click goes to norvitiaBanner's object, which the printer names as the press
        // target.
        Item(admin.transNorvitiaBanner.gameObject, admin.norvitiaBanner.gameObject, "ButtonNorvitiaBannerAd");
        // Filled last so that the fields set by hand above are kept rather than replaced.
        Fill(admin);

        Fill(Obj(null, "GameBehavior").AddComponent<GameBehavior>());
        Fill(Obj(null, "GoalBehavior").AddComponent<GoalBehavior>());
        Fill(Obj(null, "NorvitiaAccountsBehavior").AddComponent<NorvitiaAccountsBehavior>());
        // Make never creates SpawnPool fields, so the pools exist only as these named scene roots.
        foreach (string pool in new[] { "Killer Sums", "Combinations", "Level Items", "Goal Items" })
            Obj(null, pool).AddComponent<SpawnPool>();
        // Created last, so its Awake runs after those of the game, goals and accounts objects
        // above.
        Fill(Obj(null, "MenuAdminBehavior").AddComponent<MenuAdminBehavior>());
    }

    #endregion

    #region Hand wiring by type (after a component's own fields exist, before its children are filled)

    static void Wire(Component c)
    {
        switch (c)
        {
            case MenuGameplay g:
                // Index 0 is the erase button and indexes 1 to 9 are the number buttons, so
                // numbers[n] is the button for digit n.
                var numbers = new tk2dSlicedSprite[10];
                var x = Obj(g.transform, "ButtonX");
                numbers[0] = x.AddComponent<tk2dSlicedSprite>();
                Item(x, g.gameObject, "ButtonX");
                for (int n = 1; n <= 9; n++)
                {
                    var go = Obj(g.transform, "NumberButton" + n);
                    var nb = go.AddComponent<NumberButton>();
                    nb.number = n;
                    nb.transMarkings = Obj(go.transform, "transMarkings").transform;
                    // Nine markings for transMarkings and six for transMarkings6x6, one per
                    // possible note.
                    for (int i = 1; i <= 9; i++) Obj(nb.transMarkings, "marking" + i).AddComponent<tk2dTiledSprite>();
                    nb.transMarkings6x6 = Obj(go.transform, "transMarkings6x6").transform;
                    for (int i = 1; i <= 6; i++) Obj(nb.transMarkings6x6, "marking" + i).AddComponent<tk2dTiledSprite>();
                    // Fill must run before the next line, because it is Fill that creates
                    // nb.spriteButton.
                    Fill(nb);
                    numbers[n] = nb.spriteButton;
                    Item(go, g.gameObject, "Button" + n);
                }
                g.buttonsNumbers = numbers;
                var input = Obj(g.transform, "KxInput");
                input.AddComponent<KxInput>();
                input.AddComponent<KxInputComboWindow>();
                // toggleAutoNotes was already created by Make, since Wire runs after the field
                // loop in Fill.
                Toggle(g.toggleAutoNotes, g.gameObject, "ButtonToggleAutonotes");
                break;
            case HelperBoardStretch h:
                // transBorders already exists here; this makes twenty tiled borders, border0 to
                // border19, under it.
                h.spriteBorders = Enumerable.Range(0, 20).Select(i => Obj(h.transBorders, "border" + i).AddComponent<tk2dTiledSprite>()).ToArray();
                break;
            case MenuSettings s:
                foreach (FieldInfo f in Fields(typeof(MenuSettings)).Where(f => f.FieldType == typeof(tk2dUIToggleButton)))
                    Toggle((tk2dUIToggleButton)f.GetValue(s), s.gameObject, "ToggleOption");
                // The new area is assigned to scrollHelper and wired to the menu in one step.
                Scroll(s.scrollHelper.scrollArea = Obj(s.transform, "scrollArea").AddComponent<tk2dUIScrollableArea>(), s, "OnScrollBarScrolling");
                break;
            case MenuSelectPack p:
                for (int n = 1; n <= 18; n++)
                {
                    // Packs 1 to 9 go under the basic packs and 10 to 18 under the premium ones.
                    var go = Obj((n <= 9 ? p.goBasicPacks : p.goPremiumPacks).transform, "Pack" + n);
                    var pack = go.AddComponent<PackItemBehavior>();
                    pack.uiItem = go.AddComponent<tk2dUIItem>();
                    pack.packNumber = n;
                    Fill(pack);
                }
                break;
            case MenuSelectLevel l:
                Scroll(l.scrollAreaLevels, l, "OnScrollBarScrolling");
                l.scrollHelper.scrollArea = l.scrollAreaLevels;
                break;
            case MenuGoals goals:
                Scroll(goals.scrollArea, goals, "OnScrollBarScrolling");
                goals.scrollHelper.scrollArea = goals.scrollArea;
                break;
            case MenuHelpGameplay help:
                Scroll(help.scrollContents, help, "OnScroll");
                help.scrollHelper.scrollArea = help.scrollContents;
                // The page scrolls: its texts, pictures and buttons sit in the content; each text carries its key.
                foreach (FieldInfo f in Fields(typeof(MenuHelpGameplay)).Where(f => f.Name.StartsWith("text") || f.Name.Contains("Image") || f.Name.EndsWith("Button")))
                {
                    GameObject part = ((Component)f.GetValue(help)).gameObject;
                    // Passing false keeps the local position, so each part sits at its own place
                    // inside the scrolled content.
                    part.transform.SetParent(help.scrollContents.contentContainer.transform, false);
                    // The key comes from the field name: "textRulesPart2" gives "Rules 2" and then
                    // "HELP RULES 2"; "Help" turns into " TEXT".
                    if (f.Name.StartsWith("text")) part.AddComponent<TextBehavior>().TextID = "HELP " + f.Name.Substring(4).Replace("Heading", "").Replace("Part", " ").Replace("Help", " TEXT").ToUpper();
                    // Every picture is 400 wide; the killer pictures are 480 high and the rest
                    // 320.
                    if (f.Name.Contains("Image")) part.AddComponent<tk2dSlicedSprite>().dimensions = new Vector2(400f, f.Name.StartsWith("transKiller") ? 480f : 320f);
                }
                break;
            case MessageBoxBehaviour messageBox:
                messageBox.LabelMessageRate.gameObject.AddComponent<TextBehavior>().TextID = "MSG RATE";
                break;
            case SelectLevelItem item:
                item.uiItem = item.GetComponent<tk2dUIItem>();
                break;
            case CombinationWindowBehavior w:
                // The window reaches left and down from its position (see its VerifyPosition).
                var box = w.GetComponent<BoxCollider>();
                // With a 300 box centred at -150,-150, the collider spans -300 to 0 on both axes
                // from the window's position.
                box.size = new Vector3(300f, 300f, 1f);
                box.center = new Vector3(-150f, -150f, 0f);
                Item(Obj(w.transform, "ButtonCloseCombinationWindow"), w.gameObject, "ButtonCloseCombinationWindow");
                break;
        }
        // Runs for every component type, including those with no case above.
        if (ButtonsOf.TryGetValue(c.GetType().Name, out string spec))
            Buttons(c, spec);
    }

    static void Scroll(tk2dUIScrollableArea area, Component target, string method)
    {
        area.contentContainer = Obj(area.transform, "contentContainer");
        area.sendMessageTarget = target.gameObject;
        area.SendMessageOnScrollMethodName = method;
    }

    static void Toggle(tk2dUIToggleButton toggle, GameObject target, string method)
    {
        toggle.sendMessageTarget = target;
        toggle.SendMessageOnToggleMethodName = method;
    }

    static void Buttons(Component owner, string spec)
    {
        // Example: "ButtonRateYes>GoRate" adds a child ButtonRateYes under GoRate, while
        // "ButtonConfirm@GoButtonConfirm" puts the item on GoButtonConfirm itself.
        foreach (string entry in spec.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            int at = entry.IndexOfAny(new[] { '@', '>' });
            string method = at < 0 ? entry : entry.Substring(0, at);
            GameObject place = owner.gameObject;
            if (at >= 0)
                place = ObjectOf(Fields(owner.GetType()).First(f => f.Name == entry.Substring(at + 1)).GetValue(owner));
            if (at < 0 || entry[at] == '>')
                place = Obj(place.transform, method);
            Item(place, owner.gameObject, method);
        }
    }

    static void Item(GameObject place, GameObject target, string method)
    {
        // Each call adds its own item, so one object can carry several; the printer lists them
        // all.
        var item = place.AddComponent<tk2dUIItem>();
        item.sendMessageTarget = target;
        item.SendMessageOnClickMethodName = method;
    }

    #endregion

    #region Filling fields by reflection

    /// <summary>Creates an object for every null public object field the game's own classes declare on c, wires c by
    /// hand, then fills the game components so created.</summary>
    static void Fill(Component c, Transform defaultParent = null)
    {
        // Order matters: all fields first, then hand wiring that reads them, then the game
        // components created, each filled under its own object.
        var created = new List<Component>();
        foreach (FieldInfo f in Fields(c.GetType()))
            Make(c, f, defaultParent ?? c.transform, created);
        Wire(c);
        foreach (Component made in created)
            Fill(made);
    }

    static object Make(Component c, FieldInfo f, Transform defaultParent, List<Component> created)
    {
        object value = f.GetValue(c);
        // Hand-set fields and holders already made through Under are kept as they are.
        if (!IsNull(value)) return value;
        Type t = f.FieldType;
        // Abstract component types cannot be added, so such fields stay null.
        bool isObject = t == typeof(GameObject) || (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract);
        // Cameras are set by hand and pools are scene roots, so these fields are never created
        // here.
        if (!isObject || t == typeof(SpawnPool) || t == typeof(Camera) || t == typeof(tk2dCamera)) return null;

        if (Self.Contains(c.GetType().Name + "." + f.Name))
        {
            // A component-typed field reuses a component already on the object before adding one.
            f.SetValue(c, t == typeof(GameObject) ? c.gameObject : t == typeof(Transform) ? c.transform : (object)(c.GetComponent(t) ?? c.gameObject.AddComponent(t)));
            // A hidden self-field hides the component's own object.
            if (Hidden.Contains(c.GetType().Name + "." + f.Name)) c.gameObject.SetActive(false);
            return f.GetValue(c);
        }
        // Reused so that a list item does not get a second tk2d item on the same object.
        if (t == typeof(tk2dUIItem) && c.GetComponent<tk2dUIItem>() != null)
        {
            // A list item's own tk2d item (level and pack items carry theirs on the same object).
            f.SetValue(c, c.GetComponent<tk2dUIItem>());
            return f.GetValue(c);
        }

        string key = c.GetType().Name + "." + f.Name;
        // If the concrete type has no Under entry, the nearest game base class that has one is
        // used.
        for (Type k = c.GetType().BaseType; !Under.ContainsKey(key) && k != null && IsGame(k); k = k.BaseType)
            if (Under.ContainsKey(k.Name + "." + f.Name)) key = k.Name + "." + f.Name;
        Transform parent = defaultParent;
        if (Under.TryGetValue(key, out string holder))
            parent = ObjectOf(Make(c, Fields(c.GetType()).First(x => x.Name == holder), defaultParent, created)).transform;

        // A prefab is a template outside the scene; the scripts instantiate (or spawn) live copies of it.
        GameObject go = f.Name.StartsWith("prefab") ? EngineHost.CreatePrefab(f.Name) : Obj(parent, f.Name, !Hidden.Contains(key));
        if (Carries.TryGetValue(key, out Type[] carried))
            foreach (Type ct in carried)
            {
                // A carried component can be the field's own type; the GetComponent below then
                // returns it instead of adding a second one.
                Component added = go.AddComponent(ct);
                // Carried game components are queued so that Fill fills their own fields as well.
                if (IsGame(ct)) created.Add(added);
            }
        object result = t == typeof(GameObject) ? go : t == typeof(Transform) ? go.transform : (object)(go.GetComponent(t) ?? go.AddComponent(t));
        f.SetValue(c, result);
        // Transforms and engine components are not filled, and nothing is queued twice.
        if (result is Component rc && !(rc is Transform) && IsGame(t) && !created.Contains(rc)) created.Add(rc);
        return result;
    }

    /// <summary>Public instance fields declared by the game's own classes (not the engine's or the stand-ins'), not [NonSerialized].</summary>
    static IEnumerable<FieldInfo> Fields(Type t)
    {
        var list = new List<FieldInfo>();
        for (Type k = t; k != null && IsGame(k); k = k.BaseType)
            list.InsertRange(0, k.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                                 .Where(f => !f.IsNotSerialized));
        return list;
    }

    /// <summary>
    /// A type is the game's own when it lives in the same assembly as AdminBehavior.
    /// </summary>
    static bool IsGame(Type t) => t.Assembly == typeof(AdminBehavior).Assembly;

    /// <summary>
    /// Unity objects that have been destroyed compare false, so they count as null and get
    /// replaced.
    /// </summary>
    static bool IsNull(object v) => v == null || (v is UnityEngine.Object o && !o);

    static GameObject ObjectOf(object v) => v as GameObject ?? ((Component)v).gameObject;

    /// <summary>A new object under parent (a scene root when null); inactive when asked.</summary>
    static GameObject Obj(Transform parent, string name, bool active = true)
    {
        var go = new GameObject(name);
        // Passing false keeps the new object at the parent's local origin.
        if (parent != null) go.transform.SetParent(parent, false);
        if (!active) go.SetActive(false);
        return go;
    }

    #endregion
}
