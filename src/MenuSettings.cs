/*
 * Settings menu that copies the savegame's options into toggle buttons when the menu opens, writes
 * them back and saves when a toggle changes, and lets the player step through languages and
 * gameplay color themes. The menu admin drives it through the transition hooks.
 * OnTransitionToStart records the menu it came from, loads the values, sets up scrolling and shows
 * the current flag and color label. OnTransitionFromStart saves and fades the background out. A
 * language change asks for confirmation only the first time. Flag sprite ids are looked up once
 * from the main sprite collection and reused.
 */
using UnityEngine;
using Norvitia;

public class MenuSettings : MenuBaseBehavior {
	public tk2dTextMesh textLanguage;
	public tk2dTextMesh textColorScheme;
	public ScrollHelperBehavior scrollHelper;
	public tk2dUIToggleButton toggleCompleteSet;
	public tk2dUIToggleButton toggleInvalidNumbers;
	public tk2dUIToggleButton toggleDoubleNumbers;
	public tk2dUIToggleButton toggleShowTime;
	public tk2dUIToggleButton toggleRemainingSum;
	public tk2dUIToggleButton toggleFillNotesStart;
	public tk2dUIToggleButton toggleInputMethod;
	public tk2dUIToggleButton toggleUpdateNotes;
	public tk2dUIToggleButton toggleMarkNumberButton;
	public tk2dUIToggleButton toggleGameCenter;
	public tk2dSprite spriteFlag;
	public GameObject GoGameCenter;
	public Transform transNorvitiaAccountsButton;
	/// <summary>
	/// Must match the cases 0 to 6 in UpdateColor; ButtonNextColor and ButtonPrevColor wrap
	/// colorSchemeGameplay within 0 to NumColorThemes-1.
	/// </summary>
	public const int NumColorThemes = 7;

	/// <summary>
	/// Set true once the player confirms a language change, after which Next/Prev language presses
	/// skip the message box; nothing in this class resets it, so it holds for the lifetime of this
	/// component.
	/// </summary>
	private bool askedChangeLanguage = false;
	// Language Flag Sprite Ids
	private bool hasSetFlagIds;
	private int spriteIdAmericanSpanish;
	private int spriteIdBrazilPortugese;
	private int spriteIdChina;
	private int spriteIdDanish;
	private int spriteIdDutch;
	private int spriteIdEnglish;
	private int spriteIdFinnish;
	private int spriteIdFrench;
	private int spriteIdGerman;
	private int spriteIdItalian;
	private int spriteIdJapanese;
	private int spriteIdKorean;
	private int spriteIdNorwegian;
	private int spriteIdRussian;
	private int spriteIdSwedish;
	
	/// <summary>
	/// Menu the settings screen was entered from, recorded in OnTransitionToStart and used as the
	/// back target; Disabled means nothing has been recorded yet.
	/// </summary>
	private MenuAdminBehavior.MenuType previousMenu = MenuAdminBehavior.MenuType.Disabled;

	// Use this for initialization
	void Start() {
		SetFlagIds();
	}

	/// <summary>
	/// Looks up each flag sprite id by name; SetLanguageFlag's switch then picks from these cached
	/// ids instead of searching by name each time.
	/// </summary>
	void SetFlagIds() {
		spriteIdAmericanSpanish = Globals.adminBehavior.spriteCollectionMain.GetSpriteIdByName("flag-american_spanish");
		spriteIdBrazilPortugese = Globals.adminBehavior.spriteCollectionMain.GetSpriteIdByName("flag-brazil_portuguese");
		spriteIdChina = Globals.adminBehavior.spriteCollectionMain.GetSpriteIdByName("flag-china");
		spriteIdDanish = Globals.adminBehavior.spriteCollectionMain.GetSpriteIdByName("flag-danish");
		spriteIdDutch = Globals.adminBehavior.spriteCollectionMain.GetSpriteIdByName("flag-dutch");
		spriteIdEnglish = Globals.adminBehavior.spriteCollectionMain.GetSpriteIdByName("flag-english");
		spriteIdFinnish = Globals.adminBehavior.spriteCollectionMain.GetSpriteIdByName("flag-finnish");
		spriteIdFrench = Globals.adminBehavior.spriteCollectionMain.GetSpriteIdByName("flag-french");
		spriteIdGerman = Globals.adminBehavior.spriteCollectionMain.GetSpriteIdByName("flag-german");
		spriteIdItalian = Globals.adminBehavior.spriteCollectionMain.GetSpriteIdByName("flag-italian");
		spriteIdJapanese = Globals.adminBehavior.spriteCollectionMain.GetSpriteIdByName("flag-japanese");
		spriteIdKorean = Globals.adminBehavior.spriteCollectionMain.GetSpriteIdByName("flag-korean");
		spriteIdNorwegian = Globals.adminBehavior.spriteCollectionMain.GetSpriteIdByName("flag-norwegian");
		spriteIdRussian = Globals.adminBehavior.spriteCollectionMain.GetSpriteIdByName("flag-russian");
		spriteIdSwedish = Globals.adminBehavior.spriteCollectionMain.GetSpriteIdByName("flag-swedish");
		hasSetFlagIds = true;
	}

	/// <summary>
	/// With a message box open, Back only closes that box and the menu stays.
	/// </summary>
	public override void OnBackButtonPressed() {
		if(Globals.messageBoxBehavior.isActive == true) {
			Globals.messageBoxBehavior.Hide();
		} else {
			// An unrecorded origin or the accounts menu both fall back to Main, so Back from
			// settings never returns into the accounts screen it may have just come back from.
			if(previousMenu == MenuAdminBehavior.MenuType.Disabled || previousMenu == MenuAdminBehavior.MenuType.NorvitiaAccounts) {
				previousMenu = MenuAdminBehavior.MenuType.Main;
			}
			Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.Settings, previousMenu, 0f);
		}
	}

	/// <summary>
	/// Apart from returning early while a message box is shown, the menu button does nothing here.
	/// </summary>
	public override void OnMenuButtonPressed() {
		if(Globals.messageBoxBehavior.isActive == true) {
			return;
		}
	}

	// Set the options in the menu
	void SetOptions() {
		// Each toggle mirrors one savegame flag; the language label is taken from the saved
		// langId.
		toggleCompleteSet.IsOn = Globals.savegame.highlightCompleteSet;
		toggleInvalidNumbers.IsOn = Globals.savegame.highlightInvalidNumbers;
		toggleDoubleNumbers.IsOn = Globals.savegame.highlightDoubleNumbers;
		toggleShowTime.IsOn = Globals.savegame.showTime;
		toggleRemainingSum.IsOn = Globals.savegame.showRemainingSum;
		toggleFillNotesStart.IsOn = Globals.savegame.fillNotesStart;
		toggleInputMethod.IsOn = Globals.savegame.inputMethod;
		toggleUpdateNotes.IsOn = Globals.savegame.updateNotes;
		toggleMarkNumberButton.IsOn = Globals.savegame.markNumberButton;
		toggleGameCenter.IsOn = Globals.savegame.useGameSocial;
		textLanguage.text = Globals.languageManager.GetLanguageNativeName(Globals.savegame.langId);
		textLanguage.Commit();
	}

	public override void OnTransitionFromStart(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to) {
		// Saving on the way out also persists color and language choices, since the color buttons
		// only change the savegame in memory.
		Globals.saveManager.Save(true);
		Globals.menuAdminBehavior.FadeOutDarkBackground();
	}

	public override void OnTransitionToStart(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to) {
		// Recorded first so OnBackButtonPressed can return to the menu that opened settings.
		previousMenu = from;
		SetOptions();
		scrollHelper.SetupMasksAndScrollbar();
		scrollHelper.FadeInScrollbar(1.5f);
		// Opaque dark gray background; the second argument depends on whether this player is in
		// A/B test group 1.
		Globals.menuAdminBehavior.FadeInDarkBackground(kTools.RGBA(18f, 18f, 18f, 255f), (ABTestObjectBehavior.testGroup == 1));
		UpdateColor();
		SetLanguageFlag();

		// The Game Center row is shown only on iOS or Mac App Store builds where
		// HasBelowMountainLion returns false; every other case hides it.
		if(NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.iOS || NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.MacAppStore) {
			if(NorvitiaPlatform.HasBelowMountainLion() == false) {
				GoGameCenter.SetActive(true);
			} else {
				GoGameCenter.SetActive(false);
			}
		} else {
			GoGameCenter.SetActive(false);
		}
		// The accounts button is only ever deactivated here when krxAccEnabled is 0, never
		// reactivated.
		if(OnlineOptions.krxAccEnabled == 0 && transNorvitiaAccountsButton.gameObject.activeSelf) {
			transNorvitiaAccountsButton.gameObject.SetActive(false);
		}
	}

	public override void OnTransitionToEnd(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to) {
		// Language-dependent text fields are refreshed once the transition has finished.
		Globals.languageManager.UpdateLanguageFields();
	}

	/// <summary>
	/// Rewrites every option from the current toggle states and saves, regardless of which toggle
	/// changed.
	/// </summary>
	void ToggleOption() {
		Globals.savegame.highlightCompleteSet = toggleCompleteSet.IsOn;
		// Turning on invalid-number highlighting needs confirmation: the toggle is switched back
		// off at once and only switched on and stored from the callback if the player confirms,
		// which happens after the Save below has already run. Turning it off takes the else branch
		// and stores directly.
		if(toggleInvalidNumbers.IsOn == true && Globals.savegame.highlightInvalidNumbers == false) {
			toggleInvalidNumbers.IsOn = false;
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO,Globals.textManager.GetText("ASK ENABLE SHOW INVALID"),Globals.textManager.GetText("YES"),Globals.textManager.GetText("NO"), delegate(MessageBoxBehaviour.MSGBOX_RESULT result) {
				if(result == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM) {
					toggleInvalidNumbers.IsOn = true;
					Globals.savegame.highlightInvalidNumbers = toggleInvalidNumbers.IsOn;
				}
			});
		} else {
			Globals.savegame.highlightInvalidNumbers = toggleInvalidNumbers.IsOn;
		}
		Globals.savegame.highlightDoubleNumbers = toggleDoubleNumbers.IsOn;
		Globals.savegame.showTime = toggleShowTime.IsOn;
		Globals.savegame.showRemainingSum = toggleRemainingSum.IsOn;
		Globals.savegame.fillNotesStart = toggleFillNotesStart.IsOn;
		Globals.savegame.inputMethod = toggleInputMethod.IsOn;
		Globals.savegame.updateNotes = toggleUpdateNotes.IsOn;
		Globals.savegame.markNumberButton = toggleMarkNumberButton.IsOn;
		Globals.savegame.useGameSocial = toggleGameCenter.IsOn;
		Globals.saveManager.Save();
	}

	void OnScrollBarScrolling() {
		scrollHelper.FadeInScrollbar(2f);
	}

	/// <summary>
	/// Behaves like ButtonNextLanguage but with an inline callback that steps to the previous
	/// language.
	/// </summary>
	void ButtonPrevLanguage() {
		if(askedChangeLanguage == false) {
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO,Globals.textManager.GetText("CHANGE LANGUAGE"),Globals.textManager.GetText("Yes"),Globals.textManager.GetText("No"), delegate(MessageBoxBehaviour.MSGBOX_RESULT result) {
				if(result == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM) {
					askedChangeLanguage = true;
					PrevLanguage();
				}
			});
		} else {
			PrevLanguage();
		}
	}

	void ButtonNextLanguage() {
		// Display message box asking if sure to change language?
		if(askedChangeLanguage == false) {
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO,Globals.textManager.GetText("CHANGE LANGUAGE"),Globals.textManager.GetText("Yes"),Globals.textManager.GetText("No"), MessageBoxChangeLanguageReply);
		} else {
			NextLanguage();
		}
	}

	/// <summary>
	/// Callback for ButtonNextLanguage's box; any result other than CONFIRM leaves the language and
	/// askedChangeLanguage unchanged.
	/// </summary>
	public void MessageBoxChangeLanguageReply(MessageBoxBehaviour.MSGBOX_RESULT result) {
		if(result == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM) {
			askedChangeLanguage = true;
			NextLanguage();
		}
	}

	void NextLanguage() {
		Globals.languageManager.SelectNextLanguage();
		// SetLanguageFlag below reads Globals.savegame.langId, so the flag follows the new
		// language only if SelectNextLanguage has updated that value.
		textLanguage.text = Globals.languageManager.GetLanguageNativeName(-1);
		textLanguage.Commit();
		SetLanguageFlag();
		UpdateDynamicFields();
	}

	void PrevLanguage() {
		Globals.languageManager.SelectPrevLanguage();
		textLanguage.text = Globals.languageManager.GetLanguageNativeName(-1);
		textLanguage.Commit();
		SetLanguageFlag();
		UpdateDynamicFields();
	}

	/// <summary>
	/// Re-running UpdateColor fetches the color theme label again from textManager, so it shows in
	/// the newly selected language.
	/// </summary>
	void UpdateDynamicFields() {
		UpdateColor();
	}

	void SetLanguageFlag() {
		if(hasSetFlagIds == false) {
			SetFlagIds();
		}
		// Maps langId 1 to 15 onto the cached flag ids, e.g. 9 shows the American Spanish flag;
		// any other value logs a warning and leaves the current flag sprite unchanged.
		switch(Globals.savegame.langId) {
		case 1:
			spriteFlag.SetSprite(spriteIdEnglish);
			break;
		case 2:
			spriteFlag.SetSprite(spriteIdNorwegian);
			break;
		case 3:
			spriteFlag.SetSprite(spriteIdDanish);
			break;
		case 4:
			spriteFlag.SetSprite(spriteIdFinnish);
			break;
		case 5:
			spriteFlag.SetSprite(spriteIdSwedish);
			break;
		case 6:
			spriteFlag.SetSprite(spriteIdGerman);
			break;
		case 7:
			spriteFlag.SetSprite(spriteIdFrench);
			break;
		case 8:
			spriteFlag.SetSprite(spriteIdItalian);
			break;
		case 9:
			spriteFlag.SetSprite(spriteIdAmericanSpanish);
			break;
		case 10:
			spriteFlag.SetSprite(spriteIdBrazilPortugese);
			break;
		case 11:
			spriteFlag.SetSprite(spriteIdRussian);
			break;
		case 12:
			spriteFlag.SetSprite(spriteIdJapanese);
			break;
		case 13:
			spriteFlag.SetSprite(spriteIdChina);
			break;
		case 14:
			spriteFlag.SetSprite(spriteIdDutch);
			break;
		case 15:
			spriteFlag.SetSprite(spriteIdKorean);
			break;
		default:
			Globals.Log("Warning: Language for flag not found: " + Globals.savegame.langId);
			break;
		}
	}

	/// <summary>
	/// Same path as the hardware back button.
	/// </summary>
	void ButtonBack() {
		OnBackButtonPressed();
	}

	/// <summary>
	/// Steps forward and wraps: 6 becomes 7, which is &gt;= NumColorThemes, so it is reset to 0.
	/// </summary>
	void ButtonNextColor() {
		Globals.savegame.colorSchemeGameplay += 1;
		if(Globals.savegame.colorSchemeGameplay >= NumColorThemes) {
			Globals.savegame.colorSchemeGameplay = 0;
		}
		UpdateColor();
	}
	
	/// <summary>
	/// Applies the theme through HelperBoardStretch first, then sets the label; a value outside 0
	/// to 6 keeps the previous label text but still commits it.
	/// </summary>
	void UpdateColor() {
		HelperBoardStretch.ChangeColorTheme();
		switch(Globals.savegame.colorSchemeGameplay) {
		case 0:
			textColorScheme.text = Globals.textManager.GetText("COL ORANGE");
			break;
		case 1:
			textColorScheme.text = Globals.textManager.GetText("COL WHITE");
			break;
		case 2:
			textColorScheme.text = Globals.textManager.GetText("COL GRAY");
			break;
		case 3:
			textColorScheme.text = Globals.textManager.GetText("COL NORMAL");
			break;
		case 4:
			textColorScheme.text = Globals.textManager.GetText("COL BLUE");
			break;
		case 5:
			textColorScheme.text = Globals.textManager.GetText("COL VANILLA");
			break;
		case 6:
			textColorScheme.text = Globals.textManager.GetText("COL LIGHT");
			break;
		}
		textColorScheme.Commit();
	}

	/// <summary>
	/// Steps back and wraps: 0 becomes -1, which is reset to NumColorThemes-1, i.e. 6.
	/// </summary>
	void ButtonPrevColor() {
		Globals.savegame.colorSchemeGameplay -= 1;
		if(Globals.savegame.colorSchemeGameplay < 0) {
			Globals.savegame.colorSchemeGameplay = NumColorThemes-1;
		}
		UpdateColor();
	}

	void ButtonNorvitiaAccounts() {
		// Without internet the player gets an OK box and stays on settings; otherwise the accounts
		// menu opens, and Back from settings afterwards goes to Main.
		if(Globals.norvitiaPlatform.IsInternetAvailable() == false) {
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC NO INTERNET"));
			return;
		}
		Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.NorvitiaAccounts);
	}
}
