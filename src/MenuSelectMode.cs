/*
 * Mode-selection menu where the player picks a puzzle type and a difficulty from two pop-up combo
 * lists. From here they can start or resume a game, open the pack list, or play the daily
 * challenge. selectedType and selectedDifficulty are the shared state: they are loaded from the
 * savegame when the screen opens, saved back on every change, and copied into
 * Globals.gameBehavior.puzzleSetup before leaving for gameplay or packs. Before starting a game,
 * the code checks for a valid saved game of that type and, if there is one, asks through a yes/no
 * message box. Every path into gameplay increments numPuzzlesPlayed and requests an interstitial
 * ad.
 */
using UnityEngine;
using DG.Tweening;
using Norvitia;

public class MenuSelectMode : MenuBaseBehavior 
{

#region Variables

	public tk2dTextMesh 	textMode;
	public tk2dTextMesh 	textDifficulty;
	public GameObject		goCheckClassic;
	public GameObject 		goCheckMini;
	public GameObject		goCheckWordoku;
	public GameObject		goCheckKiller;
	public GameObject 		goCheckEasiest;
	public GameObject 		goCheckEasier;
	public GameObject		goCheckMedium;
	public GameObject 		goCheckHarder;
	public GameObject		goCheckHardest;
	public Transform		transComboMode;
	public Transform		transComboDiff;
	public Transform		transButtonEasiest;
	public Transform		transButtonEasier;
	public Transform		transButtonMedium;
	public Transform		transButtonHarder;
	public Transform		transButtonHardest;
	/// <summary>
	/// Dimming backdrop behind whichever combo list is open. It fades to 80% black when a list
	/// opens and back to transparent when it closes, and it is deactivated together with the list.
	/// </summary>
	public tk2dTiledSprite	spriteComboBlackBack;
	public GuiAnchor 		anchorSeeAllButton;

	/// <summary>
	/// Type chosen on this screen. It is restored from Globals.savegame.currentPlayedMode each time
	/// the screen opens and written back there by SelectNewMode.
	/// </summary>
	private PuzzleSetup.SudokuType	selectedType;
	private PuzzleSetup.Difficulty selectedDifficulty = PuzzleSetup.Difficulty.Easiest;

#endregion

#region Setup

	/// <summary>
	/// In the premium version the See All button's anchor gets a y offset of 60, and Setup is
	/// called again after the offset changes.
	/// </summary>
	void Start()
	{
		if (Globals.norvitiaPlatform.IsPremiumVersion() == true)
		{
			anchorSeeAllButton.anchorOffset.y = 60.0f;
			anchorSeeAllButton.Setup();
		}
	}

#endregion
	
#region Callbacks from Base

	/// <summary>
	/// Back closes one layer per press, in this order: the message box, then the mode list, then
	/// the difficulty list. Only when none of them is open does it return to the main menu. Unlike
	/// the other menus, it hides an active message box instead of ignoring the press.
	/// </summary>
	public override void OnBackButtonPressed()
	{
		if (Globals.messageBoxBehavior.isActive == true)
		{
			Globals.messageBoxBehavior.Hide(false);
		}
		else
		{
			if (transComboMode.gameObject.activeSelf == true)
			{
				CloseCombo(transComboMode);
			}
			else
			{
				if (transComboDiff.gameObject.activeSelf == true)
				{
					CloseCombo(transComboDiff);
				}
				else
				{
					Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.SelectMode, MenuAdminBehavior.MenuType.Main, 0, false);
				}
			}
		}
	}

	public override void OnMenuButtonPressed()
	{
		// Don't do anything if the popup messagebox is active
		if (Globals.messageBoxBehavior.isActive == true)
		{
			return;
		}
		
	}
	
#endregion

#region Button Callbacks

	void ButtonBack()
	{
		OnBackButtonPressed();
	}

	/// <summary>
	/// Writes the chosen type and difficulty into the shared puzzleSetup. It then asks that same
	/// object for the next pack and then the next level.
	/// </summary>
	void ButtonStartGame()
	{
		Globals.gameBehavior.puzzleSetup.sudokuType						=	selectedType;
		Globals.gameBehavior.puzzleSetup.difficulty						=	selectedDifficulty;
		Globals.gameBehavior.puzzleSetup.packNo							=	Globals.gameBehavior.puzzleSetup.GetNextLevelPack();
		Globals.gameBehavior.puzzleSetup.levelNo						=	Globals.gameBehavior.puzzleSetup.GetNextLevel();

		// First see if this type of game has a game in progress
		bool hasExistingGame = false;
		// The four checks below compare the same sudokuType, so at most one can match. A saved
		// string counts as progress only when kTools.IsValidString accepts it with 10 as its
		// second argument.
		string progressString = null;

		// Classic
		if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku9x9)
		{
			if (kTools.IsValidString(Globals.savegame.currentClassicGame, 10) == true)
			{
				progressString = Globals.savegame.currentClassicGame;
				hasExistingGame = true;
			}
		}

		// Sudoku 6x6
		if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
		{
			if (kTools.IsValidString(Globals.savegame.current6x6Game, 10) == true)
			{
				progressString = Globals.savegame.current6x6Game;
				hasExistingGame = true;
			}
		}

		// Wordoku
		if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Wordoku)
		{
			if (kTools.IsValidString(Globals.savegame.currentWordokuGame, 10) == true)
			{
				progressString = Globals.savegame.currentWordokuGame;
				hasExistingGame = true;
			}
		}

		// Killer
		if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
		{
			if (kTools.IsValidString(Globals.savegame.currentKillerGame, 10) == true)
			{
				progressString = Globals.savegame.currentKillerGame;
				hasExistingGame = true;
			}
		}
		
		if (hasExistingGame == true)
		{
			string msg = Globals.textManager.GetText("HAVE PROGRESS");
			
			if (progressString != null)
			{
				string progress = "";
				// The placeholder becomes the localized PUZZLE text, then " # " with the saved
				// level number, then the saved difficulty text in parentheses. If no metadata can
				// be extracted, msg keeps the unreplaced placeholder.
				PuzzleSetup savedSetup = Globals.gameBehavior.ExtractMetaDataFromSavegame(progressString);
				if (savedSetup != null)
				{
					progress += Globals.textManager.GetText("PUZZLE");
					progress += " # " + savedSetup.GetPuzzleLevelNo();
					progress += " (" + savedSetup.GetDifficultyText() + ")";

					msg = msg.Replace("#PROGRESS-STRING#", progress);
				}
			}
			else
			{
				msg = msg.Replace("#PROGRESS-STRING#", "");
			}

			// CONFIRM and the other result both go to OnMsgCompleteResume. The last callback,
			// OnStartGameClickedOutside, goes through OnBackButtonPressed.
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO, msg, 
                       Globals.textManager.GetText("YES"), Globals.textManager.GetText("NO"), OnMsgCompleteResume, OnStartGameClickedOutside);
		}
		else
		{
			// Start the awesome game
			Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.SelectMode, MenuAdminBehavior.MenuType.Gameplay, 0, false);

			// Increment the number of puzzles played
			Globals.savegame.numPuzzlesPlayed++;
			
			// Show an interstitial ad
			if (NorvitiaAdSystem.Instance != null)
			{
				NorvitiaAdSystem.Instance.ShowInterstitial();
			}
		}
	}

	/// <summary>
	/// If the message box is still active, OnBackButtonPressed takes its first branch and only
	/// hides the box, so this screen stays open.
	/// </summary>
	void OnStartGameClickedOutside()
	{
		OnBackButtonPressed();
	}

	/// <summary>
	/// On CONFIRM, loads the saved game and goes to gameplay. On any other result, it advances the
	/// played-level counter. In the free version the counter wraps to 0 once it reaches
	/// highestFreeLevel. A counter of 0 restarts at pack 1, level 0, set 0; otherwise puzzleSetup
	/// supplies the next pack and level. Both branches then count the puzzle and request an ad.
	/// </summary>
	void OnMsgCompleteResume(MessageBoxBehaviour.MSGBOX_RESULT result)
	{
		if (result == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM)
		{
			// Resume
			Globals.gameBehavior.LoadGameplay();
			Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.SelectMode, MenuAdminBehavior.MenuType.Gameplay, 0, false);
		}
		else
		{
			// Don't resume game
			// Also need to advance the number of levels played
			Globals.gameBehavior.IncreaseCurrentPlayedLevel();
			
			// If this is the full version, we are done
			if (Globals.norvitiaPlatform.IsPremiumVersion() == false)
			{
				// Free trial, so we must determine if we are
				// now exceeding the highest free allowable level
				if (Globals.gameBehavior.CurrentPlayedLevel >= Globals.norvitiaPlatform.highestFreeLevel)
				{
					// If we are here, then the game has been won
					// We need to clear the progress variable and start over
					Globals.gameBehavior.CurrentPlayedLevel = 0;
				}
			}
			
			// This also catches the free-version wrap above. Example: with highestFreeLevel 20, a
			// counter that reaches 20 is reset to 0, and play restarts at pack 1, level 0.
			if (Globals.gameBehavior.CurrentPlayedLevel == 0)
			{
				// We have finished all the game play, so we 
				// need to start from the beginning
				Globals.gameBehavior.puzzleSetup.packNo 		= 1;
				Globals.gameBehavior.puzzleSetup.levelNo		= 0;
				Globals.gameBehavior.puzzleSetup.levelSet 		= 0;
			}
			else
			{
				// Start a new game
				Globals.gameBehavior.puzzleSetup.packNo 		= Globals.gameBehavior.puzzleSetup.GetNextLevelPack();
				Globals.gameBehavior.puzzleSetup.levelNo		= Globals.gameBehavior.puzzleSetup.GetNextLevel();
				// Packs above 9 use level set 1 and all others use set 0. For example, pack 10
				// gives levelSet 1 and pack 9 gives 0.
				if (Globals.gameBehavior.puzzleSetup.packNo > 9)
				{
					Globals.gameBehavior.puzzleSetup.levelSet 	= 1;
				}
				else
				{
					Globals.gameBehavior.puzzleSetup.levelSet 	= 0;
				}
			}
			
			Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.SelectMode, MenuAdminBehavior.MenuType.Gameplay, 0, false);
		}

		// Increment the number of puzzles played
		Globals.savegame.numPuzzlesPlayed++;
		
		// Show an interstitial ad
		if (NorvitiaAdSystem.Instance != null)
		{
			NorvitiaAdSystem.Instance.ShowInterstitial();
		}
	}

	/// <summary>
	/// Opens the list only when it is closed. It grows the list from zero scale to full size over
	/// 0.35 s while the backdrop darkens over 0.2 s. The current type's check is turned on every
	/// time, because OnTransitionToStart leaves all checks off.
	/// </summary>
	void ButtonComboGameMode()
	{
		// Open the combo box
		if (transComboMode.gameObject.activeSelf == false)
		{
			transComboMode.gameObject.SetActive(true);
			transComboMode.DOScale(Vector3.one, 0.35f).SetEase(Ease.OutSine);
			spriteComboBlackBack.gameObject.SetActive(true);
			spriteComboBlackBack.DOColor(new Color(0.0f, 0.0f, 0.0f, 0.8f), 0.2f);
		}
		
		// Turn on the check box of the selected mode
		switch (selectedType)
		{
			case PuzzleSetup.SudokuType.Sudoku9x9:
			{
				goCheckClassic.SetActive(true);
				break;
			}
			case PuzzleSetup.SudokuType.Sudoku6x6:
			{
				goCheckMini.SetActive(true);
				break;
			}
			case PuzzleSetup.SudokuType.Wordoku:
			{
				goCheckWordoku.SetActive(true);
				break;
			}
			case PuzzleSetup.SudokuType.Killer:
			{
				goCheckKiller.SetActive(true);
				break;
			}
		}
	}

	/// <summary>
	/// Opens and marks the list the same way as ButtonComboGameMode, but for difficulties. It also
	/// lays out the buttons for the current type.
	/// </summary>
	void ButtonComboDifficulty()
	{
		// Open the combo box
		if (transComboDiff.gameObject.activeSelf == false)
		{
			transComboDiff.gameObject.SetActive(true);
			transComboDiff.DOScale(Vector3.one, 0.35f).SetEase(Ease.OutSine);
			spriteComboBlackBack.gameObject.SetActive(true);
			spriteComboBlackBack.DOColor(new Color(0.0f, 0.0f, 0.0f, 0.8f), 0.2f);
		}
		
		// Turn on the check box of the selected difficulty
		switch (selectedDifficulty)
		{
			case PuzzleSetup.Difficulty.Easiest:
			{
				goCheckEasiest.SetActive(true);
				break;
			}
			case PuzzleSetup.Difficulty.Easier:
			{
				goCheckEasier.SetActive(true);
				break;
			}
			case PuzzleSetup.Difficulty.Medium:
			{
				goCheckMedium.SetActive(true);
				break;
			}
			case PuzzleSetup.Difficulty.Harder:
			{
				goCheckHarder.SetActive(true);
				break;
			}
			case PuzzleSetup.Difficulty.Hardest:
			{
				goCheckHardest.SetActive(true);
				break;
			}
		}
		
		// Only Classic has the Harder and Easier options
		if (selectedType != PuzzleSetup.SudokuType.Sudoku9x9)
		{
			// With only three options, Easiest, Medium and Hardest sit at y 100, 0 and -100.
			// Classic spreads them to 200, 0 and -200 and reactivates Easier and Harder.
			transButtonEasiest.SetY(100.0f);
			transButtonEasier.gameObject.SetActive(false);
			transButtonMedium.SetY(0.0f);
			transButtonHarder.gameObject.SetActive(false);
			transButtonHardest.SetY(-100.0f);
		}
		else
		{
			transButtonEasiest.SetY(200.0f);
			transButtonEasier.gameObject.SetActive(true);
			transButtonMedium.SetY(0.0f);
			transButtonHarder.gameObject.SetActive(true);
			transButtonHardest.SetY(-200.0f);
		}
	}

	/// <summary>
	/// After a 0.1 s delay, shrinks the list to zero over 0.35 s and fades the backdrop to
	/// transparent over 0.2 s. When the shrink completes, the admin's delayed coroutine deactivates
	/// the list and backdrop one frame later. Until then activeSelf stays true, so the back button
	/// and OnTransitionFromStart still treat the list as open.
	/// </summary>
	void CloseCombo(Transform transCombo)
	{
		transCombo.DOScale(Vector3.zero, 0.35f).SetDelay(0.1f).SetEase(Ease.InSine).OnComplete(() => 
		{
			StartCoroutine(Globals.adminBehavior.DelayedCoroutine(() =>
			{
				transCombo.gameObject.SetActive(false);
				spriteComboBlackBack.gameObject.SetActive(false);
			}, AdminBehavior.DelayedActionType.OneFrame, 0.0f));
		});
		spriteComboBlackBack.DOColor(new Color(0.0f, 0.0f, 0.0f, 0.0f), 0.2f).SetDelay(0.1f);
	}

	void ButtonClassic()
	{
		SelectNewMode(PuzzleSetup.SudokuType.Sudoku9x9);
		CloseCombo(transComboMode);
	}

	void ButtonMini()
	{
		SelectNewMode(PuzzleSetup.SudokuType.Sudoku6x6);
		CloseCombo(transComboMode);
	}

	void ButtonWordoku()
	{
		SelectNewMode(PuzzleSetup.SudokuType.Wordoku);
		CloseCombo(transComboMode);
	}

	void ButtonKiller()
	{
		SelectNewMode(PuzzleSetup.SudokuType.Killer);
		CloseCombo(transComboMode);
	}

	void ButtonDiffEasiest()
	{
		SelectNewDifficulty(PuzzleSetup.Difficulty.Easiest);
		CloseCombo(transComboDiff);
	}

	void ButtonDiffEasier()
	{
		// We do not have easier as an option for other game types
		if (selectedType != PuzzleSetup.SudokuType.Sudoku9x9)
		{
			return;
		}

		SelectNewDifficulty(PuzzleSetup.Difficulty.Easier);
		CloseCombo(transComboDiff);
	}
	
	void ButtonDiffMedium()
	{
		SelectNewDifficulty(PuzzleSetup.Difficulty.Medium);
		CloseCombo(transComboDiff);
	}
	
	void ButtonDiffHarder()
	{
		// We do not have harder as an option for other game types
		if (selectedType != PuzzleSetup.SudokuType.Sudoku9x9)
		{
			return;
		}
		
		SelectNewDifficulty(PuzzleSetup.Difficulty.Harder);
		CloseCombo(transComboDiff);
	}
	
	void ButtonDiffHardest()
	{
		SelectNewDifficulty(PuzzleSetup.Difficulty.Hardest);
		CloseCombo(transComboDiff);
	}
	
	/// <summary>
	/// Clears all four mode checks, then turns on the new type's check and sets its localized
	/// label. For non-classic types, Easier becomes Easiest and Harder becomes Hardest through
	/// SelectNewDifficulty, so the difficulty label and its saved value follow. The type is saved
	/// as an int, which OnTransitionToStart casts back.
	/// </summary>
	void SelectNewMode(PuzzleSetup.SudokuType newType)
	{
		selectedType = newType;

		goCheckClassic.SetActive(false);
		goCheckMini.SetActive(false);
		goCheckWordoku.SetActive(false);
		goCheckKiller.SetActive(false);
		
		switch (selectedType)
		{
			case PuzzleSetup.SudokuType.Sudoku9x9:
			{
				textMode.text = Globals.textManager.GetText("CLASSIC");
				goCheckClassic.SetActive(true);
				break;
			}
			case PuzzleSetup.SudokuType.Sudoku6x6:
			{
				textMode.text = Globals.textManager.GetText("MINI");
				goCheckMini.SetActive(true);
				break;
			}
			case PuzzleSetup.SudokuType.Wordoku:
			{
				textMode.text = Globals.textManager.GetText("WORDOKU");
				goCheckWordoku.SetActive(true);
				break;
			}
			case PuzzleSetup.SudokuType.Killer:
			{
				textMode.text = Globals.textManager.GetText("KILLER");
				goCheckKiller.SetActive(true);
				break;
			}
		}
		
		// Only Classic has harder & easier options
		if (selectedType != PuzzleSetup.SudokuType.Sudoku9x9)
		{
			if (selectedDifficulty == PuzzleSetup.Difficulty.Easier)
			{
				SelectNewDifficulty(PuzzleSetup.Difficulty.Easiest);
			}

			if (selectedDifficulty == PuzzleSetup.Difficulty.Harder)
			{
				SelectNewDifficulty(PuzzleSetup.Difficulty.Hardest);
			}
		}

		// Save the mode info
		Globals.savegame.currentPlayedMode			=	(int)selectedType;
	}

	/// <summary>
	/// MenuSelectPack builds its description text from the type and difficulty copied here.
	/// </summary>
	void ButtonSeeAllPuzzles()
	{
		Globals.gameBehavior.puzzleSetup.sudokuType = selectedType;
		Globals.gameBehavior.puzzleSetup.difficulty = selectedDifficulty;

		Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.SelectMode, MenuAdminBehavior.MenuType.SelectPack, 0, false);
	}

	/// <summary>
	/// Does for the five difficulties what SelectNewMode does for types: it clears every check,
	/// turns on the matching check and label, and saves the difficulty as an int.
	/// </summary>
	void SelectNewDifficulty(PuzzleSetup.Difficulty newDifficulty)
	{
		selectedDifficulty = newDifficulty;

		goCheckEasiest.SetActive(false);
		goCheckEasier.SetActive(false);
		goCheckMedium.SetActive(false);
		goCheckHarder.SetActive(false);
		goCheckHardest.SetActive(false);

		switch (selectedDifficulty)
		{
			case PuzzleSetup.Difficulty.Easiest:
			{
				textDifficulty.text = Globals.textManager.GetText("DIFF EASIEST");
				goCheckEasiest.SetActive(true);
				break;
			}
			case PuzzleSetup.Difficulty.Easier:
			{
				textDifficulty.text = Globals.textManager.GetText("DIFF EASIER");
				goCheckEasier.SetActive(true);
				break;
			}
			case PuzzleSetup.Difficulty.Medium:
			{
				textDifficulty.text = Globals.textManager.GetText("DIFF MEDIUM");
				goCheckMedium.SetActive(true);
				break;
			}
			case PuzzleSetup.Difficulty.Harder:
			{
				textDifficulty.text = Globals.textManager.GetText("DIFF HARDER");
				goCheckHarder.SetActive(true);
				break;
			}
			case PuzzleSetup.Difficulty.Hardest:
			{
				textDifficulty.text = Globals.textManager.GetText("DIFF HARDEST");
				goCheckHardest.SetActive(true);
				break;
			}
		}

		// Save the difficulty info
		Globals.savegame.currentPlayedDifficulty	=	(int)selectedDifficulty;
	}

	/// <summary>
	/// The daily challenge uses its own save slot, currentDailyGame. If that slot holds a valid
	/// game, the player is asked whether to resume it, with the placeholder filled by the saved
	/// type text. Otherwise a new daily puzzle is offered directly.
	/// </summary>
	void ButtonDailyChallenge()
	{
		if (kTools.IsValidString(Globals.savegame.currentDailyGame, 10) == true)
		{
			string msg = Globals.textManager.GetText("HAVE PROGRESS");
			
			if (Globals.savegame.currentDailyGame != null)
			{
				string progress = "";
				PuzzleSetup savedSetup = Globals.gameBehavior.ExtractMetaDataFromSavegame(Globals.savegame.currentDailyGame);
				if (savedSetup != null)
				{
					progress += savedSetup.GetTypeText();
					msg = msg.Replace("#PROGRESS-STRING#", progress);
				}
			}
			else
			{
				msg = msg.Replace("#PROGRESS-STRING#", "");
			}

			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO, msg, Globals.textManager.GetText("YES"), 
			                              Globals.textManager.GetText("NO"), OnMsgCompleteResumeDaily, null, true);
		}
		else
		{
			AskAboutNewDailyPuzzle();
		}
	}

	/// <summary>
	/// On CONFIRM, hides the box, closes the mode list, sets the daily flag before LoadGameplay,
	/// and goes to gameplay. Otherwise it asks about a new daily puzzle one frame later through the
	/// admin's coroutine, which runs after this callback has returned.
	/// </summary>
	void OnMsgCompleteResumeDaily(MessageBoxBehaviour.MSGBOX_RESULT result)
	{
		if (result == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM)
		{
			// Resumed
			Globals.messageBoxBehavior.Hide(true);
			CloseCombo(transComboMode);
			
			Globals.gameBehavior.puzzleSetup.isDailyChallenge = true;
			Globals.gameBehavior.LoadGameplay();
			Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.SelectMode, MenuAdminBehavior.MenuType.Gameplay, 0, false);

			// Increment the number of puzzles played
			Globals.savegame.numPuzzlesPlayed++;
			
			// Show an interstitial ad
			if (NorvitiaAdSystem.Instance != null)
			{
				NorvitiaAdSystem.Instance.ShowInterstitial();
			}
		}
		else
		{
			Globals.adminBehavior.StartCoroutine(Globals.adminBehavior.DelayedCoroutine(() =>
			{
				AskAboutNewDailyPuzzle();
			}, AdminBehavior.DelayedActionType.OneFrame, 0.0f));
		}
	}

	/// <summary>
	/// Clears dailyOptions, then fetches the daily file, type, difficulty, prompt text and level
	/// number from GetDailyPuzzleDetails. The lambda captures these values, and only CONFIRM starts
	/// the puzzle with them.
	/// </summary>
	void AskAboutNewDailyPuzzle()
	{
        string		filename	= "";
        string      msg         = "";
        PuzzleSetup.SudokuType theType  = PuzzleSetup.SudokuType.Sudoku9x9;
		PuzzleSetup.Difficulty theDiff	= PuzzleSetup.Difficulty.Easiest;
		int 		levelno		= 0;

		Globals.gameBehavior.puzzleSetup.dailyOptions = 0;
		Globals.gameBehavior.GetDailyPuzzleDetails(-1, out filename, out theType, out theDiff, out msg, out levelno);

        Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO, msg, Globals.textManager.GetText("YES"), Globals.textManager.GetText("NO"), result => 
		{
			if (result == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM)
			{
                StartDailyPuzzle(filename, theType, levelno, theDiff);
            }
        });
	}

    /// <summary>
    /// Level numbers above 99 become 1, so level 100 starts level 1. The method fills puzzleSetup
    /// with the daily file, type, level, difficulty and pack 1, and marks it as daily. It saves the
    /// current daily day before dailyManager.StartNewPuzzle and the gameplay transition.
    /// </summary>
    void StartDailyPuzzle(string filename, PuzzleSetup.SudokuType theType, int levelno, PuzzleSetup.Difficulty theDiff)
    {
		CloseCombo(transComboMode);

		// Maximum 99 difficult puzzles
		if (levelno > 99)
		{
			levelno = 1;
		}

		Globals.gameBehavior.puzzleSetup.dailyFilename				= 	filename;
		Globals.gameBehavior.puzzleSetup.sudokuType					=	theType;
		Globals.gameBehavior.puzzleSetup.levelNo					=	levelno;
		Globals.gameBehavior.puzzleSetup.packNo						=	1;
		Globals.gameBehavior.puzzleSetup.difficulty					=	theDiff;
		Globals.gameBehavior.puzzleSetup.isDailyChallenge			=	true;
		Globals.savegame.dayOfCurrentDailyGame						=	Globals.gameBehavior.GetDailyDay();

        Globals.dailyManager.StartNewPuzzle();

		// Start the awesome game
		Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.SelectMode, MenuAdminBehavior.MenuType.Gameplay, 0, false);

		// Increment the number of puzzles played
		Globals.savegame.numPuzzlesPlayed++;
		
		// Show an interstitial ad
		if (NorvitiaAdSystem.Instance != null)
		{
			NorvitiaAdSystem.Instance.ShowInterstitial();
		}
	}

#endregion

#region Called from Menu Admin

	/// <summary>
	/// The difficulty passed to SelectNewDifficulty is read after SelectNewMode has run. So a saved
	/// Easier with a non-classic mode ends as Easiest. Both calls turn a check on, which is why
	/// every check is switched off afterwards. The combo handlers re-mark the right check when a
	/// list opens.
	/// </summary>
	public override void OnTransitionToStart(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to)
	{
		// Be sure to scale down the combo boxes
		transComboMode.localScale							=	Vector3.zero;
		transComboDiff.localScale							=	Vector3.zero;

		// Setup the stuff
		selectedType										=	(PuzzleSetup.SudokuType)Globals.savegame.currentPlayedMode;
		selectedDifficulty									=	(PuzzleSetup.Difficulty)Globals.savegame.currentPlayedDifficulty;
		SelectNewMode(selectedType);
		SelectNewDifficulty(selectedDifficulty);

		// All checks are off by default
		goCheckClassic.SetActive(false);
		goCheckMini.SetActive(false);
		goCheckWordoku.SetActive(false);
		goCheckKiller.SetActive(false);
		
		goCheckEasiest.SetActive(false);
		goCheckEasier.SetActive(false);
		goCheckMedium.SetActive(false);
		goCheckHarder.SetActive(false);
		goCheckHardest.SetActive(false);

		// Clear the daily challenge flag
		Globals.gameBehavior.puzzleSetup.isDailyChallenge	=	false;
	}

	/// <summary>
	/// When leaving, hides any message box and starts closing each list that is still active. A
	/// list being closed shrinks to zero scale, which is the size its open tween grows from next
	/// time.
	/// </summary>
	public override void OnTransitionFromStart(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to)
	{
		if (Globals.messageBoxBehavior.isActive == true)
		{
			Globals.messageBoxBehavior.Hide(false);
		}
		
		// Close MODE COMBO if open
		if (transComboMode.gameObject.activeSelf == true)
		{
			CloseCombo(transComboMode);
		}
		
		// Close DIFF COMBO if open
		if (transComboDiff.gameObject.activeSelf == true)
		{
			CloseCombo(transComboDiff);
		}
	}

#endregion
}
