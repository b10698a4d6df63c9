/*
 * Runs the in-game screen of the sudoku menus: menu transitions, the two in-game overlay menus,
 * the puzzle-won window, and the buttons that forward player input to Globals.gameBehavior. The
 * menu admin calls the four OnTransition hooks in order; they load or save gameplay, show
 * first-run help, and raise or lower the framerate. Most state lives in gameBehavior, GameOptions
 * and the save game, while this class keeps the two menu-visibility flags and
 * winWindowIsFullyShown, which gates the won-window buttons until the star animations have run.
 * Many steps go through DelayedCoroutine so that they run a frame or some seconds later, which is
 * why several callbacks re-check state when they fire.
 */
using System;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using PathologicalGames;

public class MenuGameplay : MenuBaseBehavior {

	public Transform transIngamePopupMenu;
	public Transform transIngameGameplayMenu;
	public tk2dUIToggleControl toggleAutoNotes;
	public tk2dSlicedSprite spriteIngamePopupMenuDarkenedBackground;
	public tk2dTextMesh textTime;
	public GameObject goAutoNotesCheck;
	public GameObject goButtonShowWordoku;
	public Transform prefabCombinationWindow;

	/// <summary>
	/// Set by ButtonMenu and cleared by CloseIngamePopupMenu; OnBackButtonPressed and
	/// OnMenuButtonPressed use it to decide what the key closes.
	/// </summary>
	public bool isShowingPopupMenu {
		get {return _isShowingPopupMenu;}
	}

	/// <summary>
	/// Set by ButtonGameplayMenu and cleared by CloseIngameGameplayMenu.
	/// </summary>
	public bool isShowingGameplayMenu {
		get {return _isShowingGameplayMenu;}
	}

	/// <summary>
	/// Cleared both when the gameplay screen finishes appearing and when it finishes leaving.
	/// </summary>
	public bool isLoadingSaveGame { get; set; }

	#region INITIALISATION

	/// <summary>
	/// Runs as the gameplay screen starts to appear. Coming back from Settings, Goals or the
	/// gameplay help reloads the saved puzzle first. Init is put off by one frame; if it returns
	/// false, a transition back to the main menu follows one second later.
	/// </summary>
	public override void OnTransitionToStart(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to)
	{
		winWindowIsFullyShown = false;
		
		if (from == MenuAdminBehavior.MenuType.Settings || from == MenuAdminBehavior.MenuType.Goals || from == MenuAdminBehavior.MenuType.HelpGameplay)
		{
			Globals.gameBehavior.LoadGameplay();
		}
		
		StartCoroutine(Globals.adminBehavior.DelayedCoroutine(()=>{	
			if (!Globals.gameBehavior.Init())
			{
				StartCoroutine(Globals.adminBehavior.DelayedCoroutine(()=>{	
					Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.Main, 0.1f);
				}, AdminBehavior.DelayedActionType.Seconds, 1)); 				
			}
		}, AdminBehavior.DelayedActionType.OneFrame, 0));	
		
		// Passes true so that closing any popup left open does not lower the framerate while the
		// transition is running.
		CloseIngamePopupMenu(true);
		
		if (Globals.savegame.showTime)
		{
			textTime.gameObject.SetActive(true);
		}
		else
		{
			textTime.gameObject.SetActive(false);
		}
		
		// ClickedNotesButton is called here only when markup mode is on, so the screen always
		// opens with notes mode off.
		if (GameOptions.markupModeOn)
		{
			Globals.gameBehavior.ClickedNotesButton(); // force the button back off!
		}
	}

    /// <summary>
    /// Runs once the screen is fully shown: restarts the timer, shows the quick help for this
    /// puzzle type once ever, lowers the framerate and hides the banner ad. Each help flag is set
    /// as soon as its box is shown, so the box does not come back whether the player answers yes or
    /// no.
    /// </summary>
    public override void OnTransitionToEnd(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to)
    {
		isLoadingSaveGame = false;
        Globals.gameBehavior.UnpauseTimer();

        switch (Globals.gameBehavior.puzzleSetup.sudokuType)
        {
            case PuzzleSetup.SudokuType.Sudoku9x9:
                if (!Globals.savegame.hasShownHelp9x9)
                {
                    mbQuickHelp.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO, Globals.textManager.GetText("QUICK HELP 9X9"), Globals.textManager.GetText("YES"), Globals.textManager.GetText("NO"), OnHelpMessageAnswer, null, false);
                    Globals.savegame.hasShownHelp9x9 = true;
                }
                break;
            case PuzzleSetup.SudokuType.Sudoku6x6:
                if (!Globals.savegame.hasShownHelp6x6)
                {
                    mbQuickHelp.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO, Globals.textManager.GetText("QUICK HELP 6X6"), Globals.textManager.GetText("YES"), Globals.textManager.GetText("NO"), OnHelpMessageAnswer, null, false);
                    Globals.savegame.hasShownHelp6x6 = true;
                }
                break;
            case PuzzleSetup.SudokuType.Wordoku:
                if (!Globals.savegame.hasShownHelpWordoku)
                {
                    mbQuickHelp.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO, Globals.textManager.GetText("QUICK HELP WORDOKU"), Globals.textManager.GetText("YES"), Globals.textManager.GetText("NO"), OnHelpMessageAnswer, null, false);
                    Globals.savegame.hasShownHelpWordoku = true;
                }
                break;
            case PuzzleSetup.SudokuType.Killer:
                if (!Globals.savegame.hasShownHelpKiller)
                {
                    mbQuickHelp.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO, Globals.textManager.GetText("QUICK HELP KILLER"), Globals.textManager.GetText("YES"), Globals.textManager.GetText("NO"), OnHelpMessageAnswer, null, false);
                    Globals.savegame.hasShownHelpKiller = true;
                }
                break;
            default:
                break;
        }

		Globals.norvitiaPlatform.SetLowerFramerate();
		
		// Hide banner
		if (NorvitiaAdSystem.Instance != null)
		{
			NorvitiaAdSystem.Instance.HideBannerAd();
		}
    }

	/// <summary>
	/// Only a confirming answer opens the help screen; any other answer just leaves the box closed.
	/// </summary>
	void OnHelpMessageAnswer(MessageBoxBehaviour.MSGBOX_RESULT result)
	{
		if (result == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM)
		{
            OpenHelpScreen();
		}
	}

    /// <summary>
    /// Picks the heading the help screen scrolls to: 0 by default, 1 for Wordoku, 2 for Killer. The
    /// transition starts one frame later, after the calling handler has returned.
    /// </summary>
    void OpenHelpScreen()
    {
        int scrollToHeading = 0;
        if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Wordoku)
        {
            scrollToHeading = 1;
        }
        if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
        {
            scrollToHeading = 2;
        }
        StartCoroutine(Globals.adminBehavior.DelayedCoroutine(() => {
            StartCoroutine(Globals.menuHelpGameplay.StartTransitionToSpecial(MenuAdminBehavior.MenuType.Gameplay, scrollToHeading));
        }, AdminBehavior.DelayedActionType.OneFrame, 0));
    }
	
	#endregion INITIALISATION
	
	#region TEARDOWN
	
	/// <summary>
	/// Leaving gameplay raises the framerate for the transition and closes the won-window gate, so
	/// no won button acts during it.
	/// </summary>
	public override void OnTransitionFromStart(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to)
	{
		Globals.norvitiaPlatform.SetHigherFramerate();
		
		winWindowIsFullyShown = false;
	}

	/// <summary>
	/// Saves progress only for an unfinished puzzle. An active auto-notes toggle is switched off
	/// both in the UI and in gameBehavior, so the next puzzle starts without it.
	/// </summary>
	public override void OnTransitionFromEnd(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to)
	{
		if (!Globals.gameBehavior.puzzleIsWon)
		{
			Globals.gameBehavior.SaveGameplay();
		}

		if (toggleAutoNotes.IsOn)
		{
			toggleAutoNotes.IsOn = false;
			Globals.gameBehavior.ToggleAutoNotes(false);
		}

		Globals.menuGameplay.isLoadingSaveGame = false;
		Globals.gameBehavior.OnLeftGameplayMenu();
	}

	#endregion TEARDOWN
	
	#region NUMBER_BUTTONS

	public tk2dSlicedSprite[] buttonsNumbers;
	
	#endregion, NUMBER_BUTTONS
	
	#region PUZZLE_WON
	/// <summary>
	/// Fully transparent black while hidden; ShowPuzzleWonWindow fades it in to 0.8 alpha.
	/// </summary>
	public tk2dSlicedSprite spriteWinBackgroundBlack;

    /// <summary>
    /// Not set in the inspector; OnInitNewGame looks up the "Combinations" pool the first time a
    /// Killer puzzle starts.
    /// </summary>
    [NonSerialized]
    public SpawnPool poolCombinations;

    public Transform transPuzzleWonMessage;
	public Transform transPuzzleWonMessageContents;
	/// <summary>
	/// The plain star sprites, shown when a star is earned in this win and hidden again 1.2 seconds
	/// after OnPuzzleWonShown runs.
	/// </summary>
	public tk2dSprite spriteStar1;
	public tk2dSprite spriteStar2;
	/// <summary>
	/// The second star sprites, which take over from the plain ones with a scale-in animation or
	/// are shown at once for stars already held.
	/// </summary>
	public tk2dSprite spriteStar1_2;
	public tk2dSprite spriteStar2_2;
	public tk2dTextMesh textHeading;
	public tk2dTextMesh textWinTime;
	
	/// <summary>
	/// False from OnPuzzleWon until OnPuzzleWonShown, 1.5 seconds later; the Next, Replay and Main
	/// Menu won buttons do nothing while it is false.
	/// </summary>
	bool winWindowIsFullyShown = false;
	
	#endregion PUZZLE_WON

	#region INFO_POPUP_MENU
	
	public tk2dTextMesh textMenuPuzzleInfo;
	public tk2dTextMesh textMenuGameplay;
	public tk2dTextMesh textBestTime;

    public tk2dSlicedSprite spriteButtonNextLevel;
    public tk2dSlicedSprite spriteButtonReplayLevel;
    public tk2dSlicedSprite spriteButtonMainMenu;

    public tk2dSlicedSprite spriteButtonGetHint;

    public tk2dTextMesh textToggleAutoNotes;

    /// <summary>
    /// Message box used only for the per-type first-run quick help, separate from
    /// Globals.messageBoxBehavior.
    /// </summary>
    public MessageBoxBehaviour mbQuickHelp;
    bool _isShowingPopupMenu = false;

	#endregion INFO_POPUP_MENU

    #region GAMEPLAY_POPUP_MENU

    bool _isShowingGameplayMenu = false;
	

    #endregion

	/// <summary>
	/// Runs 1.5 seconds after the won window opens, once its 0.3 s delay plus 0.7 s scale-in have
	/// finished. A star sprite still inactive here stands for a newly won star: it pops in from 3x
	/// to 1x scale over 0.4 s, the second one 0.5 s later.
	/// </summary>
	void OnPuzzleWonShown()
	{	
		winWindowIsFullyShown = true;

		if (!spriteStar1_2.gameObject.activeSelf)
		{
			// New record! New star!
			spriteStar1_2.gameObject.SetActive(true);
			spriteStar1_2.transK.localScale = Vector3.one * 3;
			spriteStar1_2.transK.DOScale(Vector3.one, 0.4f).SetEase(Ease.OutSine).SetAutoKill();
		}

        if (!Globals.gameBehavior.secondStarDisabled && !spriteStar2_2.gameObject.activeSelf)
        {
			StartCoroutine(Globals.adminBehavior.DelayedCoroutine(()=>{	
				// New record! New star!
				spriteStar2_2.gameObject.SetActive(true);
				spriteStar2_2.transK.localScale = Vector3.one * 3;
				spriteStar2_2.transK.DOScale(Vector3.one, 0.4f).SetEase(Ease.OutSine).SetAutoKill();				
			}, AdminBehavior.DelayedActionType.Seconds, 0.5f));
        }

		// After 1.2 seconds the plain stars are hidden so only the second sprites stay, and a
		// rating request is made if the network object exists.
		StartCoroutine(Globals.adminBehavior.DelayedCoroutine(()=>{	
			// Back to normal star!
			spriteStar1.gameObject.SetActive(false);
            if (!Globals.gameBehavior.secondStarDisabled)
            {
                spriteStar2.gameObject.SetActive(false);
            }

			if (NorvitiaNetwork.Instance != null)
			{
				NorvitiaNetwork.Instance.AskRate(true);
			}
		}, AdminBehavior.DelayedActionType.Seconds, 1.2f));

		// Show banner
		if (NorvitiaAdSystem.Instance != null)
		{
			NorvitiaAdSystem.Instance.ShowBannerAd(true);
		}

		// Revert back to premium menu if necessary
		if (NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.MacAppStore &&
		Globals.adminBehavior.norvitiaBanner != null && Globals.adminBehavior.norvitiaBanner.IsReady)
		{
			Globals.adminBehavior.transNorvitiaBanner.gameObject.SetActive(true);
		}
	}

	// KILLER
	public CombinationWindowBehavior SpawnCombinationsWindow()
    {
        try
        {
            if (poolCombinations.Count > 0)
            {
                // Never disposed en being destroyed. Just reuse the first one...
                return poolCombinations[0].GetComponent<CombinationWindowBehavior>();
            }
            else
            {
                Transform newObj = poolCombinations.Spawn(prefabCombinationWindow);
				newObj.parent = trans;
				newObj.localPosition = new Vector3(0, 0, -3.2f);
                return newObj.GetComponent<CombinationWindowBehavior>();
            }
        }
        catch (Exception e)
        {
            Globals.Log("Exception in SpawnCombinationsWindow(): " + e.ToString());
        }

        return null;
    }

    /// <summary>
    /// Safe to call before the pool exists; it does nothing when the pool is null or empty.
    /// </summary>
    public void DeSpawnCombinationsWindow()
    {
        if (poolCombinations != null && poolCombinations.Count > 0)
        {
            poolCombinations.DespawnAll();
        }
    }
	
	#region BUTTON_HANDLING
	
	/// <summary>
	/// Ignored for daily challenges, where this button is grayed out, and until the won window is
	/// fully shown. Hides the ad and the won window, then starts the next level with a fresh,
	/// running timer.
	/// </summary>
	void ButtonWonNextLevel()
	{
        if (Globals.gameBehavior.puzzleSetup.isDailyChallenge)
        {
            return;
        }

		if (!winWindowIsFullyShown)
		{
            return;
		}

		if (NorvitiaAdSystem.Instance != null)
		{
			NorvitiaAdSystem.Instance.HideBannerAd();
		}

		HidePuzzleWonWindow();
		
		Globals.gameBehavior.StartNextLevel();
		Globals.gameBehavior.InitTimer();
		Globals.gameBehavior.UnpauseTimer();

        // Disable premium banner manually
        Globals.adminBehavior.transNorvitiaBanner.gameObject.SetActive(false);
    }

	void ButtonHelp()
	{	
        OpenHelpScreen();
	}
    void ButtonHelpFromMenu()
    {
        HidePuzzleWonWindow();
        OpenHelpScreen(); 
    }
    /// <summary>
    /// Steps CurrentPlayedLevel back by one before RestartPuzzle, wrapping below zero to the last
    /// level of the current version. Example: level 0 becomes -1, then highestPremiumLevel on
    /// premium or highestFreeLevel otherwise.
    /// </summary>
    void ButtonWonReplayLevel()
	{
		if (!winWindowIsFullyShown)
		{
			return;
		}
		
		Globals.gameBehavior.CurrentPlayedLevel--;
		if (Globals.gameBehavior.CurrentPlayedLevel < 0)
		{
			int lastLevel = Globals.norvitiaPlatform.highestFreeLevel;
			if (Globals.norvitiaPlatform.IsPremiumVersion())
			{
				lastLevel = Globals.norvitiaPlatform.highestPremiumLevel;
			}
			
			Globals.gameBehavior.CurrentPlayedLevel = lastLevel;
		}

		if (NorvitiaAdSystem.Instance != null)
		{
			NorvitiaAdSystem.Instance.HideBannerAd();
		}

		HidePuzzleWonWindow();
		
		Globals.gameBehavior.RestartPuzzle();
        // Disable premium banner manually
        Globals.adminBehavior.transNorvitiaBanner.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Only acts once the won window is fully shown. The back key also comes here while a puzzle is
	/// won, so it is gated the same way.
	/// </summary>
	void ButtonWonMainMenu()
	{
		if (!winWindowIsFullyShown)
		{
			return;
		}
		
		HidePuzzleWonWindow();
		
		Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.Gameplay, MenuAdminBehavior.MenuType.Main);

		if (NorvitiaAdSystem.Instance != null)
		{
			NorvitiaAdSystem.Instance.ShowBannerAd(true);
		}

        // Disable premium banner manually
        Globals.adminBehavior.transNorvitiaBanner.gameObject.SetActive(false);      
	}
	
	void ButtonSettings()
	{
		HidePuzzleWonWindow();
		Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.Gameplay, MenuAdminBehavior.MenuType.Settings);
	}
	
	/// <summary>
	/// Asks first; ClickedSkipMessage does the skip only on confirm.
	/// </summary>
	void ButtonSkip()
	{
        Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO, Globals.textManager.GetText("MSG SKIP"), Globals.textManager.GetText("YES"), Globals.textManager.GetText("NO"), ClickedSkipMessage);
	}

    /// <summary>
    /// SetNextLevel is called before StartNextLevel, and the timer is reset and unpaused; the popup
    /// menu is then closed, which unpauses the timer again.
    /// </summary>
    void ClickedSkipMessage(MessageBoxBehaviour.MSGBOX_RESULT res)
    {
        if (res == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM)
        {
            Globals.gameBehavior.SetNextLevel();
            Globals.gameBehavior.StartNextLevel();
            Globals.gameBehavior.InitTimer();
            Globals.gameBehavior.UnpauseTimer();

            CloseIngamePopupMenu();
        } 
    }

	/// <summary>
	/// Closes the gameplay menu and the won window before the transition, so neither is left open
	/// when the player comes back.
	/// </summary>
	void ButtonGoals()
	{
		CloseIngameGameplayMenu();
		HidePuzzleWonWindow();
		Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.Gameplay, MenuAdminBehavior.MenuType.Goals);
	}
	
	/// <summary>
	/// NOTES
	/// </summary>
    public tk2dSlicedSprite spriteButtonUndo;
    public tk2dSlicedSprite spriteButtonNotes;

	/// <summary>
	/// Sets up one new puzzle: the 6x6 helper board for 6x6 puzzles and the 9-wide one for every
	/// other type, the combinations pool lookup for the first Killer puzzle, the visual board, the
	/// auto-notes toggle taken from GameOptions, and the Undo and Notes button tints.
	/// </summary>
	public void OnInitNewGame()
    {
        // set helper board
        if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
        {
            Globals.gameBehavior.helperBoardStretch6.Setup();
        }
        else
        {
            Globals.gameBehavior.helperBoardStretch9.Setup();

            if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer && poolCombinations == null)
            {
                poolCombinations = PoolManager.Pools["Combinations"];
            }
        }

        // fill visual board
        Globals.gameBehavior.FillVisualBoardBeforePlay();

		// Set sliders	
		toggleAutoNotes.IsOn = GameOptions.enableAutoMarkup;
	
		// Update Undo icon
		UpdateUndoButton();
		UpdateNotesButton();
	}
	
	/// <summary>
	/// White when gameBehavior has undo steps left, gray otherwise; callers refresh it after Undo,
	/// restart and new game.
	/// </summary>
	public void UpdateUndoButton()
	{
		if (Globals.gameBehavior.hasUndos)
		{
			spriteButtonUndo.color = Color.white;
		}
		else
		{
			spriteButtonUndo.color = Color.gray;
		}
	}
	
	/// <summary>
	/// Gray when manual notes are not allowed at all; otherwise red while notes mode is on and
	/// white while it is off.
	/// </summary>
	public void UpdateNotesButton()
	{
		if (GameOptions.allowManualMarkup)
		{
			if (GameOptions.markupModeOn)
			{
				spriteButtonNotes.color = Color.red;
			}
			else
			{
				spriteButtonNotes.color = Color.white;
			}			
		}
		else
		{
			spriteButtonNotes.color = Color.gray;
		}
	}
	
	/// <summary>
	/// Switches auto notes off first through ButtonToggleAutonotes; outside a daily challenge, with
	/// the toggle now off, that reaches ToggleAutoNotes(false). Then every note is cleared.
	/// </summary>
	void ButtonClearAllNotes()
	{
		if (toggleAutoNotes.IsOn)
		{
			toggleAutoNotes.IsOn = false;
			ButtonToggleAutonotes();
		}

		Globals.gameBehavior.ClearAllMarkups();
	}
	

	void ButtonShowWordokuWord()
	{
		Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO, Globals.textManager.GetText("ASK SHOW WORD"), 
			Globals.textManager.GetText("YES"), Globals.textManager.GetText("NO"), OnGetWordokuAnswer);
	}
	
	/// <summary>
	/// On confirm the Wordoku word is revealed and the popup menu closes; otherwise nothing
	/// changes.
	/// </summary>
	void OnGetWordokuAnswer(MessageBoxBehaviour.MSGBOX_RESULT result)
	{
		if (result == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM)
		{
			Globals.gameBehavior.RevealWordokuWord();
			CloseIngamePopupMenu();
		}
	}
	
	/// <summary>
	/// Leaves for the main menu and shows the banner ad there. The popup flag is not cleared here.
	/// </summary>
	void ButtonBackToMenu()
	{
		Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.Gameplay, MenuAdminBehavior.MenuType.Main);
		
		if (NorvitiaAdSystem.Instance != null)
		{
			NorvitiaAdSystem.Instance.ShowBannerAd(true);
		}    
	}
	
	/// <summary>
	/// Closes the popup before asking, so the question box is not stacked over the menu.
	/// </summary>
	void ButtonRestart()
	{
		CloseIngamePopupMenu();
		Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO, Globals.textManager.GetText("ASK RESTART"), 
			Globals.textManager.GetText("YES"), Globals.textManager.GetText("NO"), OnCompleteRestartChoice);		
	}
	
	/// <summary>
	/// After a confirmed restart the undo tint is refreshed, since the restarted puzzle may have no
	/// undo steps.
	/// </summary>
	void OnCompleteRestartChoice(MessageBoxBehaviour.MSGBOX_RESULT result)
	{
		if (result == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM)
		{
			Globals.gameBehavior.RestartPuzzle();
			UpdateUndoButton();
		}
	}
	
	/// <summary>
	/// Does nothing in a daily challenge or on a won puzzle. While the second star is still
	/// possible the player must first confirm a yes/no question; once it is lost, the reveal-cell
	/// instructions are shown directly, one frame later.
	/// </summary>
	void ButtonGetHint()
	{
        if (Globals.gameBehavior.puzzleSetup.isDailyChallenge)
        {
            return;
        }

		if (Globals.gameBehavior.puzzleIsWon)
		{
			return;
		}		
		
        if (!Globals.gameBehavior.secondStarDisabled)
        {
		    Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO, Globals.textManager.GetText("ASK GET HINT"), 
			    Globals.textManager.GetText("YES"), Globals.textManager.GetText("NO"), OnGetHintAnswer, null, true);		
        }
        else
        {
			StartCoroutine(Globals.adminBehavior.DelayedCoroutine(()=>{	
				Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ASK REVEAL CELL"), 
					Globals.textManager.GetText("OK"), string.Empty, OnRevealCellAnswer);			
			}, AdminBehavior.DelayedActionType.OneFrame, 0));				
        }
	}
	
	/// <summary>
	/// On confirm the OK box with the reveal instructions is shown one frame later, after this
	/// callback has returned; any other answer hides the message box.
	/// </summary>
	void OnGetHintAnswer(MessageBoxBehaviour.MSGBOX_RESULT result)
	{
		if (result == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM)
		{
			StartCoroutine(Globals.adminBehavior.DelayedCoroutine(()=>{	
	            Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ASK REVEAL CELL"), 
		            Globals.textManager.GetText("OK"), string.Empty, OnRevealCellAnswer);			
			}, AdminBehavior.DelayedActionType.OneFrame, 0));							
		}
		else
		{
			Globals.messageBoxBehavior.Hide(true);
		}
	}
	
	/// <summary>
	/// Arms reveal mode in gameBehavior, with notes mode turned off first. The next press of Undo,
	/// Notes, a number key or either menu button calls DisableReveal.
	/// </summary>
	void OnRevealCellAnswer(MessageBoxBehaviour.MSGBOX_RESULT result)
	{
		if (result == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM)
		{
			// Turn off notes mode
			if (GameOptions.markupModeOn)
			{
				ButtonNotes();
			}
			
			Globals.gameBehavior.EnableReveal();
			
			CloseIngameGameplayMenu();
		}
	}

	/// <summary>
	/// In a daily challenge the click is reverted by flipping the toggle back, so auto notes cannot
	/// change there. When the click turns the toggle on, it is flipped back off until
	/// OnToggleAutoNotesAnswer confirms, either after a yes/no question while the second star is
	/// still possible or at once when it is already lost. Turning it off passes straight through.
	/// </summary>
	void ButtonToggleAutonotes()
	{
        if (Globals.gameBehavior.puzzleSetup.isDailyChallenge)
        {
            toggleAutoNotes.IsOn = !toggleAutoNotes.IsOn;
            return;
        }
		// Always ask if we are enabling it
		if (toggleAutoNotes.IsOn)
		{
			toggleAutoNotes.IsOn = !toggleAutoNotes.IsOn;

            if (!Globals.gameBehavior.secondStarDisabled)
            {
                Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO, Globals.textManager.GetText("ASK ENABLE AUTONOTES"),
                    Globals.textManager.GetText("YES"), Globals.textManager.GetText("NO"), OnToggleAutoNotesAnswer);
            }
            else
            {
                OnToggleAutoNotesAnswer(MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM);
            }
		}
		else
		{
			Globals.gameBehavior.ToggleAutoNotes(toggleAutoNotes.IsOn);
		}
	}
	
	/// <summary>
	/// Flips the toggle back on, then enables auto notes, sets secondStarDisabled and drops the
	/// markup undo steps. A non-confirming answer leaves the toggle off.
	/// </summary>
	void OnToggleAutoNotesAnswer(MessageBoxBehaviour.MSGBOX_RESULT result)
	{
		if (result == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM)
		{
			// Set to ON
			toggleAutoNotes.IsOn = !toggleAutoNotes.IsOn;
			
			Globals.gameBehavior.ToggleAutoNotes(toggleAutoNotes.IsOn);
			Globals.gameBehavior.secondStarDisabled = true;

            // Remove markup undos
            Globals.gameBehavior.RemoveMarkupUndos();
		}		
	}
	

	/// <summary>
	/// Only fills notes when the auto-markup option is off; with it on this button does nothing.
	/// </summary>
	void ButtonFillNotesOnce()
	{
		if (GameOptions.enableAutoMarkup)
		{
			return;
		}
		
		Globals.gameBehavior.FillNotesOnStart(false);
		CloseIngameGameplayMenu();
	}

	void ButtonCloseIngameGameplayMenu()
	{
		CloseIngameGameplayMenu();
	}
	
	void ButtonCloseIngamePopupMenu()
	{
		CloseIngamePopupMenu();
	}
	
	#endregion BUTTON_HANDLING
	
	#region HELPER_FUNCTIONS
	
	/// <summary>
	/// Runs only while the popup is showing. It scales the popup to zero and fades the shared
	/// darkened background over 0.2 s, then deactivates both 0.3 s later (time * 1.5). The flag is
	/// cleared at once, so the delayed step can see whether the menu was reopened meanwhile. The
	/// timer is unpaused right away.
	/// </summary>
	void CloseIngamePopupMenu(bool dontLowerFramerate = false)
	{
		if (!_isShowingPopupMenu)
		{
			return;
		}

        float time = 0.2f;
		
		transIngamePopupMenu.DOScale(Vector3.zero, time).SetEase(Ease.InSine).SetAutoKill();
		spriteIngamePopupMenuDarkenedBackground.DOColor(new Color(0, 0, 0, 0.0f), 0.2f).SetAutoKill();
		
		StartCoroutine(Globals.adminBehavior.DelayedCoroutine(()=>{	
			// A menu opened again in the meantime stays.
			if (_isShowingPopupMenu) return;
			transIngamePopupMenu.gameObject.SetActive(false);
			spriteIngamePopupMenuDarkenedBackground.gameObject.SetActive(false);
			
            if (!dontLowerFramerate)
            {
			    Globals.norvitiaPlatform.SetLowerFramerate();
            }
		}, AdminBehavior.DelayedActionType.Seconds, time * 1.5f));
		
		_isShowingPopupMenu = false;

        Globals.gameBehavior.UnpauseTimer();
	}
	
	/// <summary>
	/// Same steps as CloseIngamePopupMenu, applied to the gameplay menu and its flag, with the same
	/// shared darkened background.
	/// </summary>
	void CloseIngameGameplayMenu(bool dontLowerFramerate = false)
	{
		if (!_isShowingGameplayMenu)
		{
			return;
		}

        float time = 0.2f;

		transIngameGameplayMenu.DOScale(Vector3.zero, time).SetEase(Ease.InSine).SetAutoKill();
		spriteIngamePopupMenuDarkenedBackground.DOColor(new Color(0, 0, 0, 0.0f), 0.2f).SetAutoKill();
		
		StartCoroutine(Globals.adminBehavior.DelayedCoroutine(()=>{	
			// A menu opened again in the meantime stays.
			if (_isShowingGameplayMenu) return;
			transIngameGameplayMenu.gameObject.SetActive(false);
			spriteIngamePopupMenuDarkenedBackground.gameObject.SetActive(false);
			
            if (!dontLowerFramerate)
            {
			    Globals.norvitiaPlatform.SetLowerFramerate();
            }
		}, AdminBehavior.DelayedActionType.Seconds, time * 1.5f));
		
		_isShowingGameplayMenu = false;

        Globals.gameBehavior.UnpauseTimer();
	}
	
	
	/// <summary>
	/// Opens the info popup. For a numbered puzzle the label is built as the "PUZZLE" text, " # ",
	/// the level number and the difficulty in brackets, for example level 12 on Medium gives
	/// "&lt;PUZZLE&gt; # 12 (&lt;BTN MEDIUM&gt;)". A daily challenge uses its own text instead of
	/// the number. The Wordoku word button shows only for non-daily Wordoku puzzles.
	/// </summary>
	void ButtonMenu()
	{
		Globals.gameBehavior.DisableReveal();
		goButtonShowWordoku.SetActive(Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Wordoku && !Globals.gameBehavior.puzzleSetup.isDailyChallenge);
		
		// Show info for this puzzle
		if (Globals.gameBehavior.puzzleSetup.isDailyChallenge)
		{
			textMenuPuzzleInfo.text = Globals.textManager.GetText("DAILY CHALLENGE");
		}
		else
		{
			textMenuPuzzleInfo.text = Globals.textManager.GetText("PUZZLE") + " # ";
			textMenuPuzzleInfo.text += Globals.gameBehavior.puzzleSetup.GetPuzzleLevelNo();
		}

		textMenuPuzzleInfo.text += " (";
		switch (Globals.gameBehavior.puzzleSetup.difficulty)
		{
			case PuzzleSetup.Difficulty.Easiest:
				textMenuPuzzleInfo.text += Globals.textManager.GetText("BTN VERY EASY");
				break;
			case PuzzleSetup.Difficulty.Easier:
				textMenuPuzzleInfo.text += Globals.textManager.GetText("BTN EASY");
				break;
			case PuzzleSetup.Difficulty.Medium:
				textMenuPuzzleInfo.text += Globals.textManager.GetText("BTN MEDIUM");
				break;
			case PuzzleSetup.Difficulty.Harder:
				textMenuPuzzleInfo.text += Globals.textManager.GetText("BTN HARD");
				break;
			case PuzzleSetup.Difficulty.Hardest:
				textMenuPuzzleInfo.text += Globals.textManager.GetText("BTN VERY HARD");
				break;
			default:
				Globals.Log("Invalid difficulty type");
				break;
		}
		textMenuPuzzleInfo.text += ")";
		
		textMenuPuzzleInfo.Commit();

        // Scale is set to zero before activating so the OutBack tween grows it from nothing
        // instead of flashing at full size.
        transIngamePopupMenu.localScale = Vector3.zero;
        transIngamePopupMenu.gameObject.SetActive(true);
		transIngamePopupMenu.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack).SetAutoKill();

		spriteIngamePopupMenuDarkenedBackground.gameObject.SetActive(true);
		spriteIngamePopupMenuDarkenedBackground.DOColor(new Color(0, 0, 0, 0.78f), 0.2f).SetAutoKill();
		
		_isShowingPopupMenu = true;

        // The timer stays paused while the menu is open; both close helpers unpause it.
        Globals.gameBehavior.PauseTimer();
	}

	/// <summary>
	/// Opens the gameplay menu. Hint and auto-notes are tinted gray in daily challenges, where
	/// their handlers do nothing.
	/// </summary>
	void ButtonGameplayMenu()
	{
		Globals.gameBehavior.DisableReveal();

        if (Globals.gameBehavior.puzzleSetup.isDailyChallenge)
        {
            spriteButtonGetHint.color = Color.gray;
            textToggleAutoNotes.color = Color.gray;
        }
        else
        {
            spriteButtonGetHint.color = Color.white;
            textToggleAutoNotes.color = Color.white;
        }

		if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
		{
			textMenuGameplay.text = Globals.textManager.GetText("GAMETIP KILLER 1");
		}
		else			
		{
			textMenuGameplay.text = Globals.textManager.GetText("GAMETIP OVERALL 1");
		}
		
		// maxChars is raised to the tip's length so the whole tip text can be shown when
		// committed.
		if (textMenuGameplay.text != null)
			textMenuGameplay.maxChars = textMenuGameplay.text.Length;
		textMenuGameplay.Commit();

        transIngameGameplayMenu.localScale = Vector3.zero;
        transIngameGameplayMenu.gameObject.SetActive(true);
		transIngameGameplayMenu.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack).SetAutoKill();
		
		spriteIngamePopupMenuDarkenedBackground.gameObject.SetActive(true);
		spriteIngamePopupMenuDarkenedBackground.DOColor(new Color(0, 0, 0, 0.78f), 0.2f).SetAutoKill();
		
		_isShowingGameplayMenu = true;

        Globals.gameBehavior.PauseTimer();
	}
	
	/// <summary>
	/// Returns every part of the won window to its hidden state: stars off with the second sprites
	/// at zero scale, texts emptied, contents at zero scale, background transparent. It then lowers
	/// the framerate that ShowPuzzleWonWindow raised.
	/// </summary>
	void HidePuzzleWonWindow()
	{
		spriteStar1.gameObject.SetActive(false);
		spriteStar2.gameObject.SetActive(false);

        spriteStar1_2.transK.localScale = Vector3.zero;
		spriteStar1_2.gameObject.SetActive(false);

		spriteStar2_2.transK.localScale = Vector3.zero;
		spriteStar2_2.gameObject.SetActive(false);

        textWinTime.text = string.Empty;
        textWinTime.Commit();

        textHeading.text = string.Empty;
        textHeading.Commit();

		transPuzzleWonMessageContents.localScale = Vector3.zero;
		transPuzzleWonMessage.gameObject.SetActive(false);

        spriteWinBackgroundBlack.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
		
		Globals.norvitiaPlatform.SetLowerFramerate();
	}
	
	/// <summary>
	/// Fills and animates the won window. The three won buttons are 500 units wide for the listed
	/// language ids and 400 for all others. The text shows the timer, with the solved word before
	/// it for Wordoku; the heading shows the level number and difficulty in quotes, or the daily
	/// text.
	/// </summary>
	void ShowPuzzleWonWindow(bool wonStar1, bool wonStar2, bool hasEarnedSecondStarBefore)
	{
		Globals.norvitiaPlatform.SetHigherFramerate();
		
		// WIDTH VARIES PER LANGUAGE
		switch (Globals.languageManager.currentLangId)
		{
		case 10:
		case 11:
		case 14:
		case 4:
			spriteButtonNextLevel.dimensions = new Vector2(500, spriteButtonNextLevel.dimensions.y);
			spriteButtonReplayLevel.dimensions = new Vector2(500, spriteButtonReplayLevel.dimensions.y);
			spriteButtonMainMenu.dimensions = new Vector2(500, spriteButtonMainMenu.dimensions.y);
			break;
		default:
			spriteButtonNextLevel.dimensions = new Vector2(400, spriteButtonNextLevel.dimensions.y);
			spriteButtonReplayLevel.dimensions = new Vector2(400, spriteButtonReplayLevel.dimensions.y);
			spriteButtonMainMenu.dimensions = new Vector2(400, spriteButtonMainMenu.dimensions.y);
			break;
		}

        // Fadein background
        spriteWinBackgroundBlack.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        spriteWinBackgroundBlack.DOColor(new Color(0.0f, 0.0f, 0.0f, 0.8f), 0.7f).SetDelay(0.3f).SetAutoKill();
		
		if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Wordoku)
		{
			// Word AND Time
			textWinTime.text = Globals.textManager.GetText("WORD").Replace("#", "\"" + Globals.gameBehavior.GetWordokuWord() + "\"");
			textWinTime.text += " - " + Globals.textManager.GetText("WIN TIME", " ") + Globals.gameBehavior.GetTimerClockString();
		}
		else
		{
			textWinTime.text = Globals.textManager.GetText("WIN TIME", " ") + Globals.gameBehavior.GetTimerClockString();
		}
		textWinTime.Commit();
		
		if (Globals.gameBehavior.puzzleSetup.isDailyChallenge)
		{
			textHeading.text = Globals.textManager.GetText("DAILY WON");
		}
		else
		{
			textHeading.text = Globals.textManager.GetText("PUZZLE WON").Replace("#", Globals.gameBehavior.puzzleSetup.GetPuzzleLevelNo().ToString());
			textHeading.text += "\n\'";
			switch (Globals.gameBehavior.puzzleSetup.difficulty)
			{
				case PuzzleSetup.Difficulty.Easiest:
					textHeading.text += Globals.textManager.GetText("BTN VERY EASY");
					break;
				case PuzzleSetup.Difficulty.Easier:
					textHeading.text += Globals.textManager.GetText("BTN EASY");
					break;
				case PuzzleSetup.Difficulty.Medium:
					textHeading.text += Globals.textManager.GetText("BTN MEDIUM");
					break;
				case PuzzleSetup.Difficulty.Harder:
					textHeading.text += Globals.textManager.GetText("BTN HARD");
					break;
				case PuzzleSetup.Difficulty.Hardest:
					textHeading.text += Globals.textManager.GetText("BTN VERY HARD");
					break;
				default:
					Globals.Log("Invalid difficulty type");
					break;
			}
			textHeading.text += "\'";
		}
		
		textHeading.Commit();
		
		// For a daily challenge the passed star flags are replaced: both count as won on a new day
		// and as not won otherwise, with hasEarnedSecondStarBefore forced true.
		if (Globals.gameBehavior.puzzleSetup.isDailyChallenge)
		{	
			// Daily challenge overrides...
			if (Globals.dailyManager.IsThisANewDay())
			{
				wonStar1 = wonStar2 = true;
			}
			else
			{
				wonStar1 = wonStar2 = false;
			}
			
			hasEarnedSecondStarBefore = true;	// Make sure second star is still showing!
		}

		// An unwon first star shows its second sprite statically. A won one shows the plain star,
		// leaving the second sprite inactive so OnPuzzleWonShown animates it in.
		if (!wonStar1)
		{
			spriteStar1_2.transK.localScale = Vector3.one;
			spriteStar1_2.gameObject.SetActive(true);		
			spriteStar1.gameObject.SetActive(false);
		}
		else
		{
			spriteStar1_2.transK.localScale = Vector3.zero;
			spriteStar1_2.gameObject.SetActive(false);		
			spriteStar1.gameObject.SetActive(true);
		}
        
        // The second sprite is shown statically only when the star was not won now but was earned
        // before; in every other case the plain star shows and OnPuzzleWonShown may animate the
        // second sprite in, unless the second star is disabled.
        if (!wonStar2 && hasEarnedSecondStarBefore)
        {
            spriteStar2_2.transK.localScale = Vector3.one;
            spriteStar2_2.gameObject.SetActive(true);
            spriteStar2.gameObject.SetActive(false);
        }
        else
        {
            spriteStar2_2.transK.localScale = Vector3.zero;
            spriteStar2_2.gameObject.SetActive(false);
            spriteStar2.gameObject.SetActive(true);
        }
		
		transPuzzleWonMessageContents.localScale = Vector3.zero;
		transPuzzleWonMessage.gameObject.SetActive(true);

		transPuzzleWonMessageContents.DOScale(Vector3.one, 0.7f).SetEase(Ease.OutSine).SetDelay(0.3f);
		
		// 1.5 s covers the 0.3 s delay plus 0.7 s scale-in, with some margin, before the won
		// buttons are unlocked.
		StartCoroutine(Globals.adminBehavior.DelayedCoroutine(()=>{	
			OnPuzzleWonShown();
		}, AdminBehavior.DelayedActionType.Seconds, 1.5f));
		
		// reduce opacity?
		if (Globals.gameBehavior.puzzleSetup.isDailyChallenge)
		{
			spriteButtonNextLevel.color = Color.gray;
		}
		else
		{
			spriteButtonNextLevel.color = Color.white;
		}

		
	}
	
	#endregion HELPER_FUNCTIONS

    /// <summary>
    /// Entry point when a puzzle is solved. The gate is closed before the window opens, and any
    /// Killer combinations window is hidden so it does not cover the result.
    /// </summary>
    public void OnPuzzleWon(bool wonStar1, bool wonStar2, bool hasEarnedSecondStarBefore)
    {
		winWindowIsFullyShown = false;
        Globals.gameBehavior.HideCombinationsWindow(true);
        ShowPuzzleWonWindow(wonStar1, wonStar2, hasEarnedSecondStarBefore);
        Globals.gameBehavior.PauseTimer();
    }

    /// <summary>
    /// Reveal mode is dropped before the undo check, so even a press with nothing to undo cancels
    /// reveal.
    /// </summary>
    void ButtonUndo()
	{
		Globals.gameBehavior.DisableReveal();
		
		if (!Globals.gameBehavior.hasUndos)
		{
			return;
		}
		
		Globals.gameBehavior.Undo();
		UpdateUndoButton();
	}
	
	/// <summary>
	/// Public so OnRevealCellAnswer can leave notes mode through it; it does nothing when manual
	/// notes are not allowed.
	/// </summary>
	public void ButtonNotes()
	{
		Globals.gameBehavior.DisableReveal();
		
		if (GameOptions.allowManualMarkup)
		{
			Globals.gameBehavior.ClickedNotesButton();
		}
	}
	
	/// <summary>
	/// Every number key cancels reveal mode before forwarding its index to gameBehavior.
	/// </summary>
	void ClickedNumberButton(int index)
	{
		Globals.gameBehavior.DisableReveal();
		
		Globals.gameBehavior.ClickedNumberButton(index);
	}
	
	/// <summary>
	/// Index 0 is the X key. Notes mode is switched off first so the press acts on the cell rather
	/// than as a note.
	/// </summary>
	void ButtonX()
	{
        if (GameOptions.markupModeOn)
        {
            Globals.gameBehavior.ClickedNotesButton();
        }

		ClickedNumberButton(0);
	}
	
	void Button1()
	{
		ClickedNumberButton(1);
	}
	
	void Button2()
	{
		ClickedNumberButton(2);
	}
	
	void Button3()
	{
		ClickedNumberButton(3);
	}
	
	void Button4()
	{
		ClickedNumberButton(4);
	}
	
	void Button5()
	{
		ClickedNumberButton(5);
	}

	void Button6()
	{
		ClickedNumberButton(6);
	}
	
	void Button7()
	{
		ClickedNumberButton(7);
	}
	
	void Button8()
	{
		ClickedNumberButton(8);
	}

    void Button9()
    {
        ClickedNumberButton(9);
    }
    #region BACK_AND_MENU

	/// <summary>
	/// The back key closes at most one thing per press, in this order: the shared message box, the
	/// info popup, the gameplay menu, the won window (through ButtonWonMainMenu, which waits for
	/// its gate), the quick help box. With nothing open it opens the info popup.
	/// </summary>
	public override void OnBackButtonPressed()
	{
        if (Globals.messageBoxBehavior.isActive)
        {
            Globals.messageBoxBehavior.Hide(false);
        }
		else if (_isShowingPopupMenu)
		{
			CloseIngamePopupMenu();
		}
		else if (_isShowingGameplayMenu)
		{
			CloseIngameGameplayMenu();
		}
		else if (Globals.gameBehavior.puzzleIsWon)
		{	
			// Back to menu button
			ButtonWonMainMenu();
		}
        else if (mbQuickHelp.isActive)
        {
            mbQuickHelp.Hide(false);
        }
		else
		{
			ButtonMenu();
		}
	}
	
	/// <summary>
	/// The menu key toggles the info popup, but only while no puzzle is won and neither message box
	/// is showing.
	/// </summary>
	public override void OnMenuButtonPressed()
	{
		if (!Globals.gameBehavior.puzzleIsWon && !mbQuickHelp.isActive && !Globals.messageBoxBehavior.isActive)
		{
			if (!_isShowingPopupMenu)
			{
				ButtonMenu();
			}
			else
			{
				CloseIngamePopupMenu();
			}
		}
	}

	#endregion BACK_AND_MENU

}
