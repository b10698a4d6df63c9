/*
 * Switches between full-screen menu panels. Awake publishes each panel's behavior into Globals.
 * StartTransition maps a from/to MenuType pair to a panel Transform and behavior, fires the start
 * callbacks on both, then uses DOTween to shrink the outgoing panel and grow the incoming one.
 * TransitionFinished deactivates the old panel, and ManualLateUpdate, at end of frame, clears
 * isDoingTransition, fires the end callbacks and only then commits currentMenu. While
 * isDoingTransition is true, new transitions and OnBackButtonPressedGeneral are ignored; back
 * button visibility and banner ads are set per target menu as a transition starts.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class MenuAdminBehavior : NorvitiaMonoBehaviour {

    /// <summary>
    /// Keys that StartTransition turns into a panel and behavior. None means no panel: it is passed
    /// as the "from" of the first menu and is the idle value of the transition fields. Disabled and
    /// None have no case in the "to" switch, so they reach its default log branch.
    /// </summary>
    public enum MenuType {
        None,
    
        Main,
        Gameplay,
        Settings,

        SelectMode,
        SelectPack,
        SelectLevel,

        HelpSelectMode,
        HelpGameplay,

        Goals,
        Connect,
        Credits,
        Upgrade,
        NorvitiaAccounts,
        Disabled
    };
    
    /// <summary>
    /// Panel roots set in the editor. Awake reads a behavior component from each one, and both
    /// switches in StartTransition hand them out, so every one must be assigned.
    /// </summary>
    public Transform MainMenu;
    public Transform Gameplay;
    public Transform Settings;
    public Transform SelectMode;
    public Transform SelectPack;
    public Transform SelectLevel;
    public Transform HelpSelectMode;
    public Transform HelpGameplay;
    public Transform Goals;
    public Transform Connect;
    public Transform Credits;
    public Transform Upgrade;
    public Transform NorvitiaAccounts;
    
    public Transform transBackButton;

    public tk2dSprite spriteBackground;
	public tk2dTiledSprite spriteDarkBackground;
	
	/// <summary>
	/// The incoming panel is placed at PositionFrontZ and the outgoing one is moved to
	/// PositionBehindZ, so the two never share a depth while both are visible.
	/// </summary>
	const float PositionBehindZ = -2;
	const float PositionFrontZ = -3;

    /// <summary>
    /// The from/to behaviors live only for one transition and are set back to null in
    /// ManualLateUpdate. currentMenuBehavior persists and receives back and menu button presses.
    /// </summary>
    MenuBaseBehavior currentMenuFromBehavior;
    MenuBaseBehavior currentMenuToBehavior;
    MenuBaseBehavior currentMenuBehavior;
	Transform transitionFrom;
	Transform transitionTo;
    
    /// <summary>
    /// Held from StartTransition until ManualLateUpdate, which passes them to the end callbacks and
    /// then resets both to None.
    /// </summary>
    MenuType currentTransitionTo;
    MenuType currentTransitionFrom;
	public bool isDoingTransition {get; private set;}
	/// <summary>
	/// Changes only at the very end of ManualLateUpdate, so it keeps reporting the previous menu
	/// for the whole animation and during the end callbacks.
	/// </summary>
	public MenuType currentMenu {get; private set;}

    #region Lifecycle

    /// <summary>
    /// Registers this admin and every panel behavior in Globals. StartTransition reads those
    /// Globals entries, so this must run before the first transition.
    /// </summary>
    void Awake() {
        Globals.menuAdminBehavior = this;

        // Load the behaviors
        Globals.menuMain = MainMenu.GetComponent<MenuMain>();
        Globals.menuGameplay = Gameplay.GetComponent<MenuGameplay>();
        Globals.menuSettings = Settings.GetComponent<MenuSettings>();
        Globals.menuSelectMode = SelectMode.GetComponent<MenuSelectMode>();
        Globals.menuSelectPack = SelectPack.GetComponent<MenuSelectPack>();
        Globals.menuSelectLevel = SelectLevel.GetComponent<MenuSelectLevel>();
        Globals.menuHelpSelectMode = HelpSelectMode.GetComponent<MenuHelpSelectMode>();
        Globals.menuHelpGameplay = HelpGameplay.GetComponent<MenuHelpGameplay>();
        Globals.menuGoals = Goals.GetComponent<MenuGoals>();
        Globals.menuConnect = Connect.GetComponent<MenuConnect>();
        Globals.menuCredits = Credits.GetComponent<MenuCredits>();
        Globals.menuUpgrade = Upgrade.GetComponent<MenuUpgrade>();
        Globals.menuNorvitiaAccounts = NorvitiaAccounts.GetComponent<MenuNorvitiaAccounts>();
    }

    /// <summary>
    /// Activates six panels at x = -5000, out of view, and turns them off again one frame later, so
    /// their first activation work is done before they are shown. MenuMain calls this when a
    /// transition into Main ends.
    /// </summary>
    public void PreLoadMenus () {
        SelectMode.localPosition = new Vector3(-5000, 0, SelectMode.localPosition.z);
        SelectMode.gameObject.SetActive(true);

        SelectPack.localPosition = new Vector3(-5000, 0, SelectPack.localPosition.z);
        SelectPack.gameObject.SetActive(true);

        SelectLevel.localPosition = new Vector3(-5000, 0, SelectLevel.localPosition.z);
        SelectLevel.gameObject.SetActive(true);
        
        Gameplay.localPosition = new Vector3(-5000, 0, Gameplay.localPosition.z);
        Gameplay.gameObject.SetActive(true);
        
        Settings.localPosition = new Vector3(-5000, 0, Gameplay.localPosition.z);
        Settings.gameObject.SetActive(true);
        
        HelpSelectMode.localPosition = new Vector3(-5000, 0, Gameplay.localPosition.z);
        HelpSelectMode.gameObject.SetActive(true);

        // Deferred through DelayedCoroutine with the OneFrame type. Each panel is put back at x =
        // 0 and deactivated, so a later transition finds it centered and inactive.
        StartCoroutine(Globals.adminBehavior.DelayedCoroutine(delegate {
            SelectMode.localPosition = new Vector3(0, 0, SelectMode.localPosition.z);
            SelectMode.gameObject.SetActive(false);

            SelectPack.localPosition = new Vector3(0, 0, SelectPack.localPosition.z);
            SelectPack.gameObject.SetActive(false);
            
            SelectLevel.localPosition = new Vector3(0, 0, SelectLevel.localPosition.z);
            SelectLevel.gameObject.SetActive(false);
            
            Gameplay.localPosition = new Vector3(0, 0, Gameplay.localPosition.z);
            Gameplay.gameObject.SetActive(false);
            
            Settings.localPosition = new Vector3(0, 0, Gameplay.localPosition.z);
            Settings.gameObject.SetActive(false);
            
            HelpSelectMode.localPosition = new Vector3(0, 0, Gameplay.localPosition.z);
            HelpSelectMode.gameObject.SetActive(false);


        }, AdminBehavior.DelayedActionType.OneFrame, 0.0f));
    }
    
    /// <summary>
    /// Forwards to the active menu only when no transition is running.
    /// </summary>
    void OnBackButtonPressedGeneral () {
        if (isDoingTransition == true)
            return;
        
        currentMenuBehavior.OnBackButtonPressed();
    }

    void Start () {
		ScaleBackground();
    }

    /// <summary>
    /// Scales the background per screen variation. iPadRetina fits the sprite's bound width to
    /// ScreenExtendsWidth. iPad scales by ScreenWidth / OriginalScreenWidth: with 1536 and 768 the
    /// scale is 2. LessThan2_3 also divides by the first camera resolution override's scale. Other
    /// variations, or a missing platform or sprite, leave the scale as it is.
    /// </summary>
    public void ScaleBackground() {
        // Scale the background
        if(Globals.norvitiaPlatform != null && spriteBackground != null) {
            if(Globals.norvitiaPlatform.screenVariation == NorvitiaPlatform.ScreenVariation.iPadRetina) {

                float scaleAmount = Globals.norvitiaPlatform.ScreenExtendsWidth / spriteBackground.CurrentSprite.GetBounds().size.x;
                spriteBackground.scale = new Vector3(scaleAmount, scaleAmount, scaleAmount);

            } else if(Globals.norvitiaPlatform.screenVariation == NorvitiaPlatform.ScreenVariation.iPad) {

                // Resize to iPad width
                spriteBackground.scale = Vector3.one * (Globals.norvitiaPlatform.ScreenWidth / Globals.norvitiaPlatform.OriginalScreenWidth);

            } else if(Globals.norvitiaPlatform.screenVariation == NorvitiaPlatform.ScreenVariation.LessThan2_3) {

                // Resize to iPad width
                spriteBackground.scale = Vector3.one * (Globals.norvitiaPlatform.ScreenWidth / (Globals.adminBehavior.tkCamera.resolutionOverride[0].scale * Globals.norvitiaPlatform.OriginalScreenWidth));

            } else {

            }
        }
    }
    
    #endregion

    

    #region Methods

    /// <summary>
    /// Uses currentMenu as the source. Requests for the menu already shown do nothing.
    /// </summary>
    public void StartTransition(MenuType to, float delay=0.0f) {
        if(to == currentMenu)
            return;

        this.StartTransition(currentMenu, to, delay);
    }

    /// <summary>
    /// Returns at once if the target is already current or another transition is running. from is
    /// not checked against currentMenu; callers such as MenuMain pass it explicitly.
    /// </summary>
    public void StartTransition(MenuType from, MenuType to, float delay=0.0f, bool fadeInsteadOfScale=false) {
        if(to == currentMenu)
            return;
        
        if(isDoingTransition == true)
            return;
        
        isDoingTransition = true;
        
        // What transition are we coming from
        switch(from) {
        case MenuType.Main:
            transitionFrom = this.MainMenu;
            this.currentMenuFromBehavior = Globals.menuMain;
            break;
        case MenuType.Gameplay:
            transitionFrom = this.Gameplay;
            this.currentMenuFromBehavior = Globals.menuGameplay;
            break;
        case MenuType.Settings:
            transitionFrom = this.Settings;
            this.currentMenuFromBehavior = Globals.menuSettings;
            break;

        case MenuType.SelectMode:
            transitionFrom = this.SelectMode;
            this.currentMenuFromBehavior = Globals.menuSelectMode;
            break;
        case MenuType.SelectPack:
            transitionFrom = this.SelectPack;
            this.currentMenuFromBehavior = Globals.menuSelectPack;
            break;
        case MenuType.SelectLevel:
            transitionFrom = this.SelectLevel;
            this.currentMenuFromBehavior = Globals.menuSelectLevel;
            break;
            
        case MenuType.HelpSelectMode:
            transitionFrom = this.HelpSelectMode;
            this.currentMenuFromBehavior = Globals.menuHelpSelectMode;
            break;
        case MenuType.HelpGameplay:
            transitionFrom = this.HelpGameplay;
            this.currentMenuFromBehavior = Globals.menuHelpGameplay;
            break;
            
        case MenuType.Goals:
            transitionFrom = this.Goals;
            this.currentMenuFromBehavior = Globals.menuGoals;
            break;
       case MenuType.Connect:
            transitionFrom = this.Connect;
            this.currentMenuFromBehavior = Globals.menuConnect;
            break;
        case MenuType.Credits:
            transitionFrom = this.Credits;
            this.currentMenuFromBehavior = Globals.menuCredits;
            break;
        case MenuType.Upgrade:
            transitionFrom = this.Upgrade;
            this.currentMenuFromBehavior = Globals.menuUpgrade;
            break;
        case MenuType.NorvitiaAccounts:
            transitionFrom = this.NorvitiaAccounts;
            this.currentMenuFromBehavior = Globals.menuNorvitiaAccounts;
            break;
        case MenuType.None:
            // If we are transitioning from nothing, its the first menu
            break;
        default:
            Globals.Log("StartTransition: Invalid from transition: " + from);
            break;
        }
        
        // What transition are we going to
        switch(to) {
        case MenuType.Main:
            transitionTo = this.MainMenu;
            this.currentMenuToBehavior = Globals.menuMain;
            break;
        case MenuType.Gameplay:
            transitionTo = this.Gameplay;
            this.currentMenuToBehavior = Globals.menuGameplay;
            break;
        case MenuType.Settings:
            transitionTo = this.Settings;
            this.currentMenuToBehavior = Globals.menuSettings;
            break;
            
        case MenuType.SelectMode:
            transitionTo = this.SelectMode;
            this.currentMenuToBehavior = Globals.menuSelectMode;
            break;
        case MenuType.SelectLevel:
            transitionTo = this.SelectLevel;
            this.currentMenuToBehavior = Globals.menuSelectLevel;
            break;
        case MenuType.SelectPack:
            transitionTo = this.SelectPack;
            this.currentMenuToBehavior = Globals.menuSelectPack;
            break;
            
        case MenuType.HelpSelectMode:
            transitionTo = this.HelpSelectMode;
            this.currentMenuToBehavior = Globals.menuHelpSelectMode;
            break;
        case MenuType.HelpGameplay:
            transitionTo = this.HelpGameplay;
            this.currentMenuToBehavior = Globals.menuHelpGameplay;
            break;
            
        case MenuType.Goals:
            transitionTo = this.Goals;
            this.currentMenuToBehavior = Globals.menuGoals;
            break;
       case MenuType.Connect:
            transitionTo = this.Connect;
            this.currentMenuToBehavior = Globals.menuConnect;
            break;
        case MenuType.Credits:
            transitionTo = this.Credits;
            this.currentMenuToBehavior = Globals.menuCredits;
            break;
        case MenuType.Upgrade:
            transitionTo = this.Upgrade;
            this.currentMenuToBehavior = Globals.menuUpgrade;
            break;
        case MenuType.NorvitiaAccounts:
            transitionTo = this.NorvitiaAccounts;
            this.currentMenuToBehavior = Globals.menuNorvitiaAccounts;
            break;
        default:
            Globals.Log("StartTransition: Invalid from transition: " + to);
            break;
        }
        
        // Back and menu presses go to the incoming menu from this point on, even before the
        // animation ends.
        currentMenuBehavior = currentMenuToBehavior;
        this.currentTransitionTo = to;
        this.currentTransitionFrom = from;

        // The target is activated before OnTransitionToStart so its callback runs on an active
        // object.
        this.transitionTo.gameObject.SetActive(true);

        // Start callbacks fire from-menu first, then to-menu. A from equal to to gets only the
        // to-menu callback.
        if (from != MenuType.None && from != to) {
            if (currentMenuFromBehavior != null)
                currentMenuFromBehavior.OnTransitionFromStart(from, to);
            else
                Globals.Log("currentMenuFromBehavior = null for FROM: " + from + ". Remember to GetComponent in Awake and adding the code file in the editor");
        }

        if (to != MenuType.None) {
            if (currentMenuToBehavior != null)
                currentMenuToBehavior.OnTransitionToStart(from, to);
            else
                Globals.Log("currentMenuFromBehavior = null for TO: " + to + ". Remember to GetComponent in Awake and adding the code file in the editor");
        }

        // Pushes the outgoing panel behind the incoming one before the shrink begins.
        if(transitionFrom != null && from != to)
            this.transitionFrom.SetZ(PositionBehindZ);

        // When from equals to, there is no animation: TransitionFinished runs immediately. Because
        // the from and to types match, that panel stays active and no from-end callback fires.
        if(from != to) {
            this.transitionTo.localScale = Vector3.one;
            // Parks the incoming panel off screen at full scale while the outgoing one shrinks.
            // TransitionFromFinished moves it to x = 0.
            this.transitionTo.localPosition = new Vector3(-5000, 0, 0);

            if(this.transitionFrom != null) {
                // A 0.05 s delay plus a 0.2 s shrink means the incoming panel starts growing at
                // about 0.25 s. Its own 0.2 s grow ends at about 0.45 s.
                this.transitionFrom.DOScale(Vector3.zero, 0.2f).SetDelay(0.05f).SetEase(Ease.OutCirc).SetAutoKill(true).OnComplete(delegate { TransitionFromFinished(); });
            } else {
                // With no outgoing panel, fadeInsteadOfScale places the target at once with no
                // tween. Otherwise it grows in from zero.
                if (!fadeInsteadOfScale) {
                    TransitionFromFinished();
                } else {
                    TransitionFadeIn();
                }
            }
        } else {
            TransitionFinished();
        }

        // Which menu are we hiding the back button for
        if(to == MenuType.Main) {
            HideBackButton();
        } else if(to == MenuType.Gameplay) {
			// Hide banner ad, be default save the setting in case of ScheduledCS-BannerAds
			if(NorvitiaAdSystem.Instance != null)
				NorvitiaAdSystem.Instance.HideBannerAd();
            HideBackButton();
        } else if(to == MenuType.NorvitiaAccounts) {
			// Hide banner ad, be default save the setting in case of ScheduledCS-BannerAds
			if(NorvitiaAdSystem.Instance != null)
				NorvitiaAdSystem.Instance.HideBannerAd();

            // Showing Norvitia Accounts menu as its own (ambiguous at the moment)
            ShowBackButton();
        } else {
            // Also invoke ad system and allow it to show banner ads on true (and overwrite user preference settings)
			if(NorvitiaAdSystem.Instance != null)
				NorvitiaAdSystem.Instance.ShowBannerAd(true, false);

            ShowBackButton();
        }
    }

    /// <summary>
    /// Acts only if the button is inactive, so repeated calls do not restart the tween. The 0.25 s
    /// delay matches the point at which the outgoing panel has finished shrinking (0.05 + 0.2).
    /// </summary>
    void ShowBackButton() {
        if(!transBackButton.gameObject.activeSelf) {
            transBackButton.localScale = Vector3.zero;
            transBackButton.gameObject.SetActive(true);
            transBackButton.DOScale(Vector3.one, 0.2f).SetDelay(0.25f).SetEase(Ease.OutBack).SetAutoKill(true);
        }
    }
    
    /// <summary>
    /// Shrinks the button first and deactivates it one frame after the tween completes, so the
    /// object stays active while it animates.
    /// </summary>
    void HideBackButton() {
        if(transBackButton.gameObject.activeSelf) {
            transBackButton.DOScale(Vector3.zero, 0.2f).SetEase(Ease.OutCirc).SetAutoKill(true).OnComplete(delegate {
                StartCoroutine(Globals.adminBehavior.DelayedCoroutine(delegate {
                    transBackButton.gameObject.SetActive(false);
                }, AdminBehavior.DelayedActionType.OneFrame, 0.0f));
            });
        }
    }

	/// <summary>
	/// With disable set to true, nothing happens. Otherwise the overlay starts with the target RGB
	/// at alpha 0 and tweens to the full target color over 0.3 s after a 0.3 s delay.
	/// </summary>
	public void FadeInDarkBackground(Color toColor, bool disable=false) {
		if(!disable) {
			this.spriteDarkBackground.color = new Color(toColor.r, toColor.g, toColor.b, 0);
            spriteDarkBackground.gameObject.SetActive(true);
			this.spriteDarkBackground.DOColor(new Color(toColor.r, toColor.g, toColor.b, toColor.a), 0.3f).SetAutoKill(true).SetDelay(0.3f);
		}
	}
	
	/// <summary>
	/// Fades from the current color to alpha 0 over 0.3 s, then deactivates the overlay one frame
	/// after the tween completes.
	/// </summary>
	public void FadeOutDarkBackground () {
		Color oldColor = this.spriteDarkBackground.color;
		this.spriteDarkBackground.DOColor(new Color(oldColor.r, oldColor.g, oldColor.b, 0), 0.3f).SetAutoKill(true).OnComplete(delegate { 
            StartCoroutine(Globals.adminBehavior.DelayedCoroutine(delegate { 
                spriteDarkBackground.gameObject.SetActive(false);
            }, AdminBehavior.DelayedActionType.OneFrame, 0.0f));
        });

    }
    
    /// <summary>
    /// Puts the target at full scale and front depth instantly, then finishes the transition.
    /// </summary>
    void TransitionFadeIn () {
        transitionTo.localScale = Vector3.one;
        this.transitionTo.localPosition = new Vector3(0, 0, PositionFrontZ);
        TransitionFinished();
    }
    
    /// <summary>
    /// Grows the incoming panel from zero at front depth. Ease.OutBack overshoots slightly past one
    /// before settling, and the completion callback finishes the transition.
    /// </summary>
    void TransitionFromFinished () {
		this.transitionTo.localScale = Vector3.zero;
		this.transitionTo.localPosition = new Vector3(0, 0, PositionFrontZ);
		this.transitionTo.DOScale(Vector3.one, 0.2f).SetDelay(0).SetEase(Ease.OutBack).SetAutoKill(true).OnComplete(delegate { 
            TransitionFinished(); 
        });
    }
    
    /// <summary>
    /// The outgoing panel is deactivated only when it differs from the target.
    /// </summary>
    void TransitionFinished () {
        // Disable the last screen
        if (transitionFrom != null && this.currentTransitionFrom != this.currentTransitionTo)
			this.transitionFrom.gameObject.SetActive(false);

		this.StartCoroutine(ManualLateUpdate());
	}

	/// <summary>
	/// The end callbacks run at end of frame, after isDoingTransition is cleared, so a callback may
	/// start a new transition. currentMenu is still the previous menu while they run, so the
	/// one-argument StartTransition would use the old menu as its source.
	/// </summary>
	private System.Collections.IEnumerator ManualLateUpdate () {
		yield return new WaitForEndOfFrame();
		
		this.isDoingTransition = false;
		
		if (this.currentMenuFromBehavior != null && this.currentTransitionFrom != this.currentTransitionTo)
			this.currentMenuFromBehavior.OnTransitionFromEnd(this.currentTransitionFrom, currentTransitionTo);
		if (this.currentMenuToBehavior != null)
			this.currentMenuToBehavior.OnTransitionToEnd(this.currentTransitionFrom, this.currentTransitionTo);
        
        this.currentMenuToBehavior = null;
        this.currentMenuFromBehavior = null;
        this.currentMenu = this.currentTransitionTo;
        this.currentTransitionTo = MenuAdminBehavior.MenuType.None;
        this.currentTransitionFrom = MenuAdminBehavior.MenuType.None;
	}
    
    /// <summary>
    /// Unlike OnBackButtonPressedGeneral, this forwards even while a transition is running.
    /// </summary>
    public void BackButtonPressed () {
        if(currentMenuBehavior != null)
            this.currentMenuBehavior.OnBackButtonPressed();
    }
    
    public void MenuButtonPressed () {
        if(currentMenuBehavior != null)
            this.currentMenuBehavior.OnMenuButtonPressed();
    }
    
    /// <summary>
    /// Loads the collection at "Backgrounds/&lt;name&gt; Data/&lt;name&gt;": a name of "Forest"
    /// gives "Backgrounds/Forest Data/Forest". It then selects the sprite of that same name in the
    /// collection and unloads unused assets.
    /// </summary>
    public void LoadBackgroundFromResource (string background, tk2dSprite sprite) {

		tk2dSpriteCollectionData SpriteCollectionData = Resources.Load("Backgrounds/" + background + " Data/" + background, typeof(tk2dSpriteCollectionData)) as tk2dSpriteCollectionData;
		LoadBackgroundData(SpriteCollectionData, background, sprite);

		Resources.UnloadUnusedAssets();
    }

    void LoadBackgroundData (tk2dSpriteCollectionData SpriteCollectionData, string background, tk2dSprite sprite) {
        sprite.SetSprite(SpriteCollectionData, background);
        SetBackgroundScale(sprite);
    }

    /// <summary>
    /// Resets the sprite to unit scale; no per-screen scaling from ScaleBackground is applied here.
    /// </summary>
    void SetBackgroundScale (tk2dSprite sprite) {
        sprite.scale = Vector3.one;
    }
    #endregion
}
