/*
 * Runs one sudoku game session for classic 9x9, 6x6, Wordoku and Killer puzzles. It builds the
 * puzzle model either from level text files or from a comma-separated save string, shows that
 * model on a fixed 9x9 grid of text meshes for digits and notes, and turns taps, number buttons
 * and undo into edits of the model. Init must run after a puzzle is chosen, or after LoadGameplay
 * has set isLoadingSaveGame, and it reuses the meshes built on its first call. Number insertions,
 * undo, cell selection and restarts end in UpdatePuzzleBoard, which recomputes auto notes, colors,
 * Killer sums and the win check. A win runs PuzzleWon, which records stars, best time and the next
 * level in the global savegame, while other components reach all this state through
 * Globals.gameBehavior.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Norvitia;
using PathologicalGames;

/// <summary>
/// Many methods reach shared state through Globals.gameBehavior rather than this, and Awake assigns
/// that global, so those calls act on whichever instance woke last.
/// </summary>
public class GameBehavior : NorvitiaMonoBehaviour
{
    /// <summary>
    /// Cloned once per cell on the first Init into transNumbers and __textNumbers; later games
    /// reuse the clones and only change their text and color.
    /// </summary>
    public Transform prefabNumber;
    /// <summary>
    /// Cloned the same way into transMarkupCells and textMarkupCells, which show the small note
    /// digits of empty cells.
    /// </summary>
    public Transform prefabMarkup;
    /// <summary>
    /// Spawned from the pool once per Killer cage by LoadKillerLevel, with its label placed near
    /// the cage's first scanned cell.
    /// </summary>
    public Transform prefabKillerSum;

    /// <summary>
    /// Board art used for 9x9, Wordoku and Killer; Init activates exactly one of this and
    /// transPuzzle6x6 for each game.
    /// </summary>
    public Transform transPuzzle;
    public Transform transPuzzle6x6;

    public Transform transMarkups;
    public Transform transNumbersObject;

    /// <summary>
    /// Parent of every spawned cage-sum label, so the labels share the board's local coordinate
    /// space.
    /// </summary>
    public Transform transKillerSumsParent;

    /// <summary>
    /// Converts tap positions to cell indices and paints cell backgrounds; helperBoardStretch6 is
    /// used only when the type is Sudoku6x6, and this one for every other type.
    /// </summary>
    public HelperBoardStretch helperBoardStretch9;
    public HelperBoardStretch helperBoardStretch6;
    /// <summary>
    /// Root of the four-sprite frame drawn around the selected cell in cell-first input; SelectCell
    /// positions the Hor and Ver pieces and DeSelectCell hides the root.
    /// </summary>
    public Transform transCellSelection;
    public Transform transCellSelectionHor1;
    public Transform transCellSelectionHor2;
    public Transform transCellSelectionVer1;
    public Transform transCellSelectionVer2;

    /// <summary>
    /// Resized by SelectCell to cellSize + 10 along their length and 7 across, so the frame
    /// overlaps the cell edges slightly.
    /// </summary>
    public tk2dTiledSprite spriteCellSelectionHor1;
    public tk2dTiledSprite spriteCellSelectionHor2;
    public tk2dTiledSprite spriteCellSelectionVer1;
    public tk2dTiledSprite spriteCellSelectionVer2;

    /// <summary>
    /// Every per-cell mesh array and the Killer cage scratch grid are sized 9x9; a 6x6 game only
    /// uses indices 0 to 5 of those same arrays.
    /// </summary>
    public const int MaxNumColumns = 9;
    public const int MaxNumRows = 9;

    public const string LEADERBOARDS_ID = "grp.se.stars";
    public const string LEADERBOARDS_GAMESERVICES_ID = "XXX";

    /// <summary>
    /// Text color of a cage sum label while it is zero or positive; UpdateKillerSums switches to
    /// ColorKillerSumNegative when the remaining sum drops below zero.
    /// </summary>
    [HideInInspector]
    public Color ColorKillerSum = new Color(0.1f, 0f, 0.75f);
    [HideInInspector]
    public Color ColorKillerSumNegative = Color.red;

    /// <summary>
    /// Color of givens and, after PuzzleWon, of every digit on the board.
    /// </summary>
    [HideInInspector]
    public Color ColorOriginalNumber = Color.black;
    /// <summary>
    /// Applied to both cells of any repeated digit in a row, column or region when
    /// highlightDoubleNumbers is on.
    /// </summary>
    [HideInInspector]
    public Color ColorIllogicalNumbers = Color.red;
    /// <summary>
    /// Applied to entries that differ from the solution when highlightInvalidNumbers is on, except
    /// in daily challenges.
    /// </summary>
    [HideInInspector]
    public Color ColorWrongNumbers = Color.red;
    [HideInInspector]
    public Color ColorHighlightComplete = Color.green;
    [HideInInspector]
    public Color ColorCellExistingNumber = new Color(246/255f, 1f, 45/255f); // Greenish cell color for when you tap an existing number.
    [HideInInspector]
    public Color ColorSelectedCage = new Color(200/255f, 115/255f, 1f);

    /// <summary>
    /// Color of player-entered digits. Killer returns ColorOriginalNumber, so entries and givens
    /// look alike there; other types return the fixed RGBA (0.1, 0.4, 0.55, 1). UpdatePuzzleBoard
    /// compares mesh colors against this value to avoid redundant writes.
    /// </summary>
    public Color ColorManualNumber
    {
        get
        {
            if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
            {
                return ColorOriginalNumber;
            }
            else
            {
                return new Color(0.1f, 0.4f, 0.55f, 1f);
            }
        }
    }

    /// <summary>
    /// RGB(255, 120, 30) becomes (1, 0.47, 0.12). FillVisualBoardBeforePlay replaces it with the
    /// theme's marker color, and NonSerialized keeps Unity from storing a scene value over this
    /// initializer.
    /// </summary>
    [NonSerialized]
    public Color ColorCellSelectedColor = RGB(255,120,30);

    [HideInInspector]
    public PuzzleSetup puzzleSetup = new PuzzleSetup();

    [HideInInspector]
    public KillerPuzzle currentKiller;

    /// <summary>
    /// Puzzle model: original holds givens (0 = empty), correct the solution, current the board as
    /// played, markup[x, y, k] is 1 when k + 1 is noted in the cell, and wasMarkupChanged flags
    /// note meshes that need redrawing. Every loader replaces it with a new instance.
    /// </summary>
    CurrentPuzzle currentPuzzle;
    /// <summary>
    /// Wordoku mapping: letters[n - 1] is the character shown for digit n.
    /// </summary>
    WordokuGameData currentWordoku;
    /// <summary>
    /// Recounted by UpdatePuzzleBoard on each call; CheckKillerWon sets it to width * height when a
    /// Killer board is solved.
    /// </summary>
    int numCorrectCells;
    KTimer timerGame = new KTimer();
    /// <summary>
    /// Index into currentKiller.cages of the cage currently tinted by the combinations window, -1
    /// when none; used to restore its cell colors later.
    /// </summary>
    int prevCombinationsCageId = -1;

    /// <summary>
    /// Set by PuzzleWon; while it is true, ReceivePuzzleClick and InsertNumber refuse edits. Init
    /// and RestartPuzzle clear it.
    /// </summary>
    public bool puzzleIsWon
    {
        get;
        private set;
    }

    /// <summary>
    /// In number-first input it holds the armed digit, with 0 meaning erase. In cell-first input
    /// SelectCell and ClickedNumberButton set it only around one UpdatePuzzleBoard call, so cells
    /// with the same digit get tinted, and then put it back to -1.
    /// </summary>
    public int currentSelectedNumber // -1 none
    {
        get; 
        private set;
    }
    /// <summary>
    /// Used only in cell-first input (savegame.inputMethod true). Stored as floats and cast to int
    /// wherever it indexes the board.
    /// </summary>
    public Vector2 currentSelectedCell // (-1,-1) none
    {
        get;
        private set;
    }

    /// <summary>
    /// True after PuzzleWon when the daily manager reported a first-time completion, which also
    /// paid two extra stars.
    /// </summary>
    public bool completedNewDailyPuzzle
    {
        get;
        private set;
    }
    /// <summary>
    /// When true, PuzzleWon awards only the first star. It is set by assist options outside daily
    /// challenges and by any reveal, and it is written into the save string.
    /// </summary>
    public bool secondStarDisabled { get; set; }

    /// <summary>
    /// Reads or writes the savegame counter for the current type and difficulty pair.
    /// </summary>
    public int CurrentPlayedLevel
    {
        get
        {
            return GetCurrentPlayedLevel();
        }
        set
        {
            SetCurrentPlayedLevel(value);
        }
    }

    /// <summary>
    /// Scales 0–255 channels to Unity's 0–1 range; RGB(255, 120, 30) gives (1, 0.47, 0.12).
    /// </summary>
    static Color RGB(float r, float g, float b)
    {
        return new Color(r / 255f, g / 255f, b / 255f);
    }

    /// <summary>
    /// Classic 9x9 keeps five difficulty counters, while 6x6, Wordoku and Killer keep only Easiest,
    /// Medium and Hardest. Any other pair falls out of the switch, is logged and reads as 0.
    /// </summary>
    int GetCurrentPlayedLevel()
    {
        switch (puzzleSetup.sudokuType)
        {
            case PuzzleSetup.SudokuType.Sudoku9x9:
                switch (puzzleSetup.difficulty)
                {
                    case PuzzleSetup.Difficulty.Easiest:            return Globals.savegame.currentPlayedLevelClassicEasiest;
                    case PuzzleSetup.Difficulty.Easier:             return Globals.savegame.currentPlayedLevelClassicEasier;
                    case PuzzleSetup.Difficulty.Medium:             return Globals.savegame.currentPlayedLevelClassicMedium;
                    case PuzzleSetup.Difficulty.Harder:             return Globals.savegame.currentPlayedLevelClassicHarder;
                    case PuzzleSetup.Difficulty.Hardest:            return Globals.savegame.currentPlayedLevelClassicHardest;
                }
                break;

            case PuzzleSetup.SudokuType.Sudoku6x6:
                switch (puzzleSetup.difficulty)
                {
                    case PuzzleSetup.Difficulty.Easiest:            return Globals.savegame.currentPlayedLevelMiniEasiest;
                    case PuzzleSetup.Difficulty.Medium:             return Globals.savegame.currentPlayedLevelMiniMedium;
                    case PuzzleSetup.Difficulty.Hardest:            return Globals.savegame.currentPlayedLevelMiniHardest;
                }
                break;

            case PuzzleSetup.SudokuType.Wordoku:
                switch (puzzleSetup.difficulty)
                {
                    case PuzzleSetup.Difficulty.Easiest:            return Globals.savegame.currentPlayedLevelWordokuEasiest;
                    case PuzzleSetup.Difficulty.Medium:             return Globals.savegame.currentPlayedLevelWordokuMedium;
                    case PuzzleSetup.Difficulty.Hardest:            return Globals.savegame.currentPlayedLevelWordokuHardest;
                }
                break;

            case PuzzleSetup.SudokuType.Killer:
                switch (puzzleSetup.difficulty)
                {
                    case PuzzleSetup.Difficulty.Easiest:            return Globals.savegame.currentPlayedLevelKillerEasiest;
                    case PuzzleSetup.Difficulty.Medium:             return Globals.savegame.currentPlayedLevelKillerMedium;
                    case PuzzleSetup.Difficulty.Hardest:            return Globals.savegame.currentPlayedLevelKillerHardest;
                }
                break;
        }

        Globals.Log("GameBehavior.CurrentPlayedLevel: invalid game mode");
        return 0;
    }

    /// <summary>
    /// Uses the same type and difficulty table as GetCurrentPlayedLevel; pairs not in the table are
    /// dropped without a log.
    /// </summary>
    void SetCurrentPlayedLevel(int theValue)
    {
        switch (puzzleSetup.sudokuType)
        {
            case PuzzleSetup.SudokuType.Sudoku9x9:
                switch (puzzleSetup.difficulty)
                {
                    case PuzzleSetup.Difficulty.Easiest:            Globals.savegame.currentPlayedLevelClassicEasiest = theValue; break;
                    case PuzzleSetup.Difficulty.Easier:             Globals.savegame.currentPlayedLevelClassicEasier = theValue; break;
                    case PuzzleSetup.Difficulty.Medium:             Globals.savegame.currentPlayedLevelClassicMedium = theValue; break;
                    case PuzzleSetup.Difficulty.Harder:             Globals.savegame.currentPlayedLevelClassicHarder = theValue; break;
                    case PuzzleSetup.Difficulty.Hardest:            Globals.savegame.currentPlayedLevelClassicHardest = theValue; break;
                }
                break;

            case PuzzleSetup.SudokuType.Sudoku6x6:
                switch (puzzleSetup.difficulty)
                {
                    case PuzzleSetup.Difficulty.Easiest:            Globals.savegame.currentPlayedLevelMiniEasiest = theValue; break;
                    case PuzzleSetup.Difficulty.Medium:             Globals.savegame.currentPlayedLevelMiniMedium = theValue; break;
                    case PuzzleSetup.Difficulty.Hardest:            Globals.savegame.currentPlayedLevelMiniHardest = theValue; break;
                }
                break;

            case PuzzleSetup.SudokuType.Wordoku:
                switch (puzzleSetup.difficulty)
                {
                    case PuzzleSetup.Difficulty.Easiest:            Globals.savegame.currentPlayedLevelWordokuEasiest = theValue; break;
                    case PuzzleSetup.Difficulty.Medium:             Globals.savegame.currentPlayedLevelWordokuMedium = theValue; break;
                    case PuzzleSetup.Difficulty.Hardest:            Globals.savegame.currentPlayedLevelWordokuHardest = theValue; break;
                }
                break;

            case PuzzleSetup.SudokuType.Killer:
                switch (puzzleSetup.difficulty)
                {
                    case PuzzleSetup.Difficulty.Easiest:            Globals.savegame.currentPlayedLevelKillerEasiest = theValue; break;
                    case PuzzleSetup.Difficulty.Medium:             Globals.savegame.currentPlayedLevelKillerMedium = theValue; break;
                    case PuzzleSetup.Difficulty.Hardest:            Globals.savegame.currentPlayedLevelKillerHardest = theValue; break;
                }
                break;
        }
    }

    /// <summary>
    /// Flips GameOptions.markupModeOn and switches every number button to match. If 0 (erase) was
    /// armed, its button is repainted white first. numberButtons must already exist, so this
    /// depends on Init having run.
    /// </summary>
    public void ClickedNotesButton()
    {
        if (currentSelectedNumber == 0)
        {
            Globals.menuGameplay.buttonsNumbers[0].color = Color.white; 
        }

        GameOptions.markupModeOn = !GameOptions.markupModeOn;
        for (int i = 0; i < numberButtons.Length; i++)
        {
            if (GameOptions.markupModeOn) numberButtons[i].SetNotesMode();
            else numberButtons[i].SetNumberMode();
        }

        Globals.menuGameplay.UpdateNotesButton();
    }

    /// <summary>
    /// Buttons register here from their own setup. Init converts the list to numberButtons only
    /// once, so buttons added after the first Init are not picked up.
    /// </summary>
    List<NumberButton> tempNumberButtons = new List<NumberButton>();
    public void AddNumberButton(NumberButton button)
    {
        tempNumberButtons.Add(button);
    }

    /// <summary>
    /// Indexed by digit minus one. Init addresses slots 0 to 8, so nine buttons numbered 1 to 9
    /// must have registered; two buttons with the same number would leave a slot null.
    /// </summary>
    NumberButton[] numberButtons;

    // Letters and numbers inserted in cells
    tk2dTextMesh[ , ] textMarkupCells;
    /// <summary>
    /// Scene objects of the note meshes, exposed through GetMarkupsTrans for other components.
    /// </summary>
    Transform[ , ] transMarkupCells;

    // Pool for the killer sums
    private PathologicalGames.SpawnPool poolKillerSums = null;

    // Numbers
    const int TotalNumNumbers = 81;
    /// <summary>
    /// Number meshes and their transforms, both 9x9 and created once; most access goes through the
    /// CellNumber helpers below.
    /// </summary>
    Transform[ , ] transNumbers;
    tk2dTextMesh[ , ] __textNumbers;

    // cell drawing variables
    float PuzzlePixelWidth = 640;
    float PuzzlePixelHeight = 640;
    /// <summary>
    /// 640 / 9 ≈ 71.1 board units per cell, used to place cage sum labels; SelectCell uses rounded
    /// integer sizes instead.
    /// </summary>
    float CellPixelSize = 640f / 9f;
    float HalfCellPixelSize = 640f / 18f;

    /// <summary>
    /// Awake runs before any Start, so other components may use Globals.gameBehavior from their
    /// Start on. The -1 markers mean no digit and no cell selected.
    /// </summary>
    void Awake()
    {
        Globals.gameBehavior = this;
        currentSelectedNumber = -1;
        currentSelectedCell = new Vector2(-1,-1);
    }

    /// <summary>
    /// True between EnableReveal and the next tap or DisableReveal; OnTap then fills the tapped
    /// empty cell with its solution digit.
    /// </summary>
    bool isSelectingCellForReveal = false;
    /// <summary>
    /// Sets the reveal state and paints every empty cell green, showing where a reveal can land.
    /// </summary>
    public void EnableReveal()
    {
        isSelectingCellForReveal = true;
        for (int i = 0; i < puzzleSetup.width; i++)
        {
            for (int j = 0; j < puzzleSetup.height; j++)
            {
                if (currentPuzzle.current[i, j] == 0)
                {
                    ColorCellReveal(i, j);
                }
            }
        }
    }

    /// <summary>
    /// Undoes the green tint only if a reveal was pending. ColorCellNormal also wipes the selection
    /// tint, so in cell-first input the row, column and region highlight is put back cell by cell.
    /// </summary>
    public void DisableReveal()
    {
        if (isSelectingCellForReveal)
        {
            for (int i = 0; i < puzzleSetup.width; i++)
            {
                for (int j = 0; j < puzzleSetup.height; j++)
                {
                    if (currentPuzzle.current[i, j] == 0)
                    {
                        ColorCellNormal(i, j);
                        if (Globals.savegame.inputMethod)
                        {
                            CheckRevertToCellSelectionColors(i, j);
                        }
                    }
                }
            }
        }
        isSelectingCellForReveal = false;
    }

    /// <summary>
    /// Repaints (x, y) with the selection color when it shares a row, column or region with the
    /// selected cell. Example with (4, 4) selected on 9x9: GetRegion gives 5 and the start is (3,
    /// 3), so (3, 5) is repainted and (0, 0) is not.
    /// </summary>
    public void CheckRevertToCellSelectionColors(int x, int y)
    {
        if (Globals.gameBehavior.currentSelectedCell.x < 0 || Globals.gameBehavior.currentSelectedCell.y < 0)
        {
            // No cell selected
            return;
        }

        if (x == Globals.gameBehavior.currentSelectedCell.x || y == Globals.gameBehavior.currentSelectedCell.y)
        {
            ColorCellSelected(x, y);
        }
        else
        {
            // Test region
            int regionStartX = 0, regionStartY = 0;
            Globals.gameBehavior.GetRegionStartPos(Globals.gameBehavior.GetRegion((int)Globals.gameBehavior.currentSelectedCell.x, (int)Globals.gameBehavior.currentSelectedCell.y) - 1, out regionStartX, out regionStartY);
            if (x >= regionStartX && x < regionStartX + Globals.gameBehavior.puzzleSetup.regionWidth)
            {
                if (y >= regionStartY && y < regionStartY + Globals.gameBehavior.puzzleSetup.regionHeight)
                {
                    ColorCellSelected(x, y);
                }
            }
        }
    }

    /// <summary>
    /// Builds the level file path and the entry index, then hands off to the loader for the type;
    /// on success the timer is reset to zero and left paused. Returns false for an unknown type or
    /// difficulty, or when the load fails.
    /// </summary>
    public bool StartLoadLevel()
    {
        string levelPack = "Puzzles/";
        int levelNo = 0;
        // Daily puzzles use the file name and level chosen by GetDailyPuzzleDetails, with no type
        // or difficulty suffix.
        if (puzzleSetup.isDailyChallenge)
        {
            levelNo = Globals.gameBehavior.puzzleSetup.levelNo;
            levelPack += Globals.gameBehavior.puzzleSetup.dailyFilename;
        }
        else
        {
            // Packs 1–9 form level set 0, in files whose names start with 1; packs 10 and up form
            // set 1, in files starting with 2. levelSet must be set here because GetCurrentLevelNo
            // reads it.
            if (puzzleSetup.packNo > 9) puzzleSetup.levelSet = 1;
            else puzzleSetup.levelSet = 0;
            if (puzzleSetup.levelSet == 0) levelPack += "1";
            else levelPack += "2";
            // Example: classic 9x9 Medium, pack 3, level 5 loads entry 205 from Puzzles/1_9_M;
            // pack 12, level 5 loads entry 1105 − 900 = 205 from Puzzles/2_9_M.
            levelNo = GetCurrentLevelNo();
            switch (puzzleSetup.sudokuType)
            {
                case PuzzleSetup.SudokuType.Sudoku6x6: levelPack += "_6"; break;
                case PuzzleSetup.SudokuType.Sudoku9x9: levelPack += "_9"; break;
                case PuzzleSetup.SudokuType.Wordoku: levelPack += "_w9"; break;
                case PuzzleSetup.SudokuType.Killer: levelPack += "_k9"; break;
                default: return false;
            }
            switch (puzzleSetup.difficulty)
            {
                case PuzzleSetup.Difficulty.Easiest: levelPack += "_VE"; break;
                case PuzzleSetup.Difficulty.Easier: levelPack += "_E"; break;
                case PuzzleSetup.Difficulty.Medium: levelPack += "_M"; break;
                case PuzzleSetup.Difficulty.Harder: levelPack += "_H"; break;
                case PuzzleSetup.Difficulty.Hardest: levelPack += "_VH"; break;
                default: return false;
            }
        }
        levelPack += "" + "";

        bool returnvalue = false;
        // 6x6 and 9x9 share LoadLevel; Wordoku and Killer have their own file formats.
        if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Wordoku)
        {
            returnvalue = LoadWordokuLevel(levelPack, levelNo);
        }
        else if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
        {
            returnvalue = LoadKillerLevel(levelPack, levelNo);
        }
        else
        {
            returnvalue = LoadLevel(levelPack, levelNo);
        }

        if (returnvalue)
        {
            // InitTimer starts and immediately pauses the clock, so the caller must unpause it
            // when play begins.
            Globals.gameBehavior.InitTimer();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the live array, not a copy, so callers see and may change the same transforms the
    /// board uses.
    /// </summary>
    public Transform[ , ] GetNumbersTrans()
    {
        return transNumbers;
    }

    public Transform[ , ] GetMarkupsTrans()
    {
        return transMarkupCells;
    }

    /// <summary>
    /// False while Init runs; ReceivePuzzleClick ignores input until Init finishes.
    /// </summary>
    bool isPuzzleInitialized = false;
    /// <summary>
    /// Prepares a game. It clears per-game state, loads the puzzle unless a save is being restored,
    /// builds the meshes and the button table on the first call, switches board and buttons to the
    /// puzzle type, and resets notes and undo. Returns false only when StartLoadLevel fails, after
    /// showing an error box.
    /// </summary>
    public bool Init()
    {
        bool fillNotesOnStart = false;
        isPuzzleInitialized = false;
        puzzleIsWon = false;
        numCorrectCells = 0;
        prevCombinationsCageId = -1;
        currentSelectedCell = new Vector2(-1, -1);
        // Hides the cell selection frame because currentSelectedCell was just cleared.
        transCellSelection.gameObject.SetActive(false);
        transCellSelection.SetY(160f);

        // When a save is being restored, LoadGameplay has already filled currentPuzzle, so loading
        // the level file and filling start notes are skipped and fillNotesOnStart stays false.
        if (!Globals.menuGameplay.isLoadingSaveGame)
        {
            if (!Globals.gameBehavior.StartLoadLevel())
            {
                Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ERROR OCCURED"), Globals.textManager.GetText("OK"), string.Empty, null, null);
                return false;
            }

            // Assist options cost the second star outside daily challenges; a daily challenge
            // keeps both stars available.
            if (Globals.savegame.highlightInvalidNumbers || GameOptions.enableAutoMarkup)
            {
                if (!puzzleSetup.isDailyChallenge)
                {
                    secondStarDisabled = true;
                }
                else
                {
                    secondStarDisabled = false;
                }
            }
            else
            {
                secondStarDisabled = false;
            }

            fillNotesOnStart = Globals.savegame.fillNotesStart;
        }

        // Force 1st pack for daily challenge
        if (Globals.gameBehavior.puzzleSetup.isDailyChallenge)
        {
            Globals.gameBehavior.puzzleSetup.packNo = 1;
        }

        isSelectingCellForReveal = false;
        // Disarms a digit left armed from the last game through ClickedNumberButton(-1), which
        // also restores that button's color.
        if (currentSelectedNumber > 0)
        {
            ClickedNumberButton(-1);
        }

        // Button numbers decide the slot, so a button with number 4 lands in slot 3 whatever the
        // registration order.
        if (numberButtons == null)
        {
            numberButtons = new NumberButton[tempNumberButtons.Count];
            for (int i = 0; i < tempNumberButtons.Count; i++)
            {
                numberButtons[tempNumberButtons[i].number-1] = tempNumberButtons[i];
            }
        }

        for (int i = 0; i < numberButtons.Length; i++)
        {
            // Each button resets its own state for the new game.
            numberButtons[i].InitBeforeGame();
        }

        Transform trans;
        int numRows = MaxNumRows, numColumns = MaxNumColumns;

        // Instantiate number cells
        if (transNumbers == null)
        {
            // Created once and reused by every later game. The loops index [j, i] with j as the
            // inner counter, but both sizes are 9, so all 81 slots get filled.
            __textNumbers = new tk2dTextMesh[numColumns, numRows];
            transNumbers = new Transform[numColumns, numRows];
            for (int i = 0; i < numColumns; i++)
                for (int j = 0; j < numRows; j++)
                {
                    trans = Instantiate(prefabNumber);
                    transNumbers[j, i] = trans;
                    __textNumbers[j, i] = transNumbers[j, i].GetComponent<tk2dTextMesh>();
                    transNumbers[j, i].parent = transNumbersObject;
                    // The string overload only changes text and leaves notes alone.
                    CellNumberSetNumber(j, i, string.Empty);
                    CellNumberCommit(j, i);
                    // Reset after parenting so the new parent's scale does not shrink or grow the
                    // clone.
                    transNumbers[j, i].localScale = Vector3.one;
                }
        }
        // Blanks all 81 number meshes, including those a 6x6 board does not use, so digits from a
        // previous 9x9 game do not stay visible.
        ClearComplete9x9Board();

        // Instantiate markup cells
        if (textMarkupCells == null)
        {
            // Note meshes are built once, the same way as the number meshes.
            textMarkupCells = new tk2dTextMesh[numColumns, numRows];
            transMarkupCells = new Transform[numColumns, numRows];
            for (int i = 0; i < numColumns; i++)
                for (int j = 0; j < numRows; j++)
                {
                    trans = Instantiate(prefabMarkup);
                    trans.parent = transMarkups;
                    transMarkupCells[j, i] = trans;
                    transMarkupCells[j, i].localScale = Vector3.one;
                    textMarkupCells[j, i] = trans.GetComponent<tk2dTextMesh>();
                    textMarkupCells[j, i].text = string.Empty;
                    textMarkupCells[j, i].Commit();
                }
        }

        // 9x9, Wordoku and Killer share the 9x9 board and show digit buttons 7 to 9. 6x6 swaps in
        // its own board, uses the 6x6 markings on buttons 1 to 6 and hides buttons 7 to 9.
        if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku9x9)
        {
            transPuzzle.gameObject.SetActive(true);
            transPuzzle6x6.gameObject.SetActive(false);

            for (int i = 0; i < 6; i++)
            {
                numberButtons[i].transMarkings6x6.gameObject.SetActive(false);
            }
            for (int i = 0; i < 9; i++)
            {
                numberButtons[i].transMarkings.gameObject.SetActive(true);
            }
            for (int i = 6; i < 9; i++)
            {
                numberButtons[i].gameObject.SetActive(true);
            }
        }
        else if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
        {
            transPuzzle.gameObject.SetActive(false);
            transPuzzle6x6.gameObject.SetActive(true);

            for (int i = 0; i < 6; i++)
            {
                numberButtons[i].transMarkings6x6.gameObject.SetActive(true);
            }
            for (int i = 0; i < 9; i++)
            {
                numberButtons[i].transMarkings.gameObject.SetActive(false);
            }
            for (int i = 6; i < 9; i++)
            {
                numberButtons[i].gameObject.SetActive(false);
            }
        }
        else if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Wordoku)
        {
            transPuzzle.gameObject.SetActive(true);
            transPuzzle6x6.gameObject.SetActive(false);

            for (int i = 0; i < 6; i++)
            {
                numberButtons[i].transMarkings6x6.gameObject.SetActive(false);
            }
            for (int i = 0; i < 9; i++)
            {
                numberButtons[i].transMarkings.gameObject.SetActive(true);
            }
            for (int i = 6; i < 9; i++)
            {
                numberButtons[i].gameObject.SetActive(true);
            }
        }
        else if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
        {
            transPuzzle.gameObject.SetActive(true);
            transPuzzle6x6.gameObject.SetActive(false);

            for (int i = 0; i < 6; i++)
            {
                numberButtons[i].transMarkings6x6.gameObject.SetActive(false);
            }
            for (int i = 0; i < 9; i++)
            {
                numberButtons[i].transMarkings.gameObject.SetActive(true);
            }
            for (int i = 6; i < 9; i++)
            {
                numberButtons[i].gameObject.SetActive(true);
            }

            for (int i = 0; i < currentKiller.cages.Count; i++)
            {
                int highestYNumber = int.MaxValue;
                for (int j = 0; j < currentKiller.cages[i].cells.Count; j++)
                {
                    if (highestYNumber > currentKiller.cages[i].cells[j].y) highestYNumber = currentKiller.cages[i].cells[j].y;
                }
            }
        }

        // True only for a freshly loaded level with the fillNotesStart option on.
        if (fillNotesOnStart)
        {
            FillNotesOnStart();
        }
        // Forces a redraw of every note mesh; for 6x6 this also blanks the meshes outside the 6x6
        // area.
        UpdateMarkupTextFields(true);

        // A new stack drops the previous game's undo history.
        undoStack = null;
        undoStack = new Stack<UndoItem>();

        Globals.menuGameplay.OnInitNewGame();
        // Closes any combinations window left from the previous game and restores its cage colors.
        HideCombinationsWindow();

        // Also runs for restored saves, where the earlier block was skipped: highlighting invalid
        // numbers disables the second star outside daily challenges. It only ever sets the flag,
        // so a true value loaded from the save is kept.
        if (Globals.savegame.highlightInvalidNumbers)
        {
            if (!Globals.gameBehavior.puzzleSetup.isDailyChallenge)
            {
                secondStarDisabled = true;
            }
        }

        isPuzzleInitialized = true;
        return true;
    }

    /// <summary>
    /// Fills notes with every candidate that fits. For Killer with insertKillerNumbers true, each
    /// cell whose notes hold exactly one candidate gets that digit, and then notes are recomputed
    /// so the new digits drop out of their peers' notes.
    /// </summary>
    public void FillNotesOnStart(bool insertKillerNumbers = true)
    {
        DoAutoMarkup();
        if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer && insertKillerNumbers)
        {
            // Insert if there is one candidate only
            bool foundAllYes = true;

            for (int i = 0; i < currentPuzzle.width; i++)
            {
                for (int j = 0; j < currentPuzzle.height; j++)
                {
                    bool found = false;
                    int foundValue = 0;
                    // Scans nine candidate slots. The first hit stores k + 1; a second hit resets
                    // foundValue to 0 and stops. Example: only markup[i, j, 2] set gives 3, while
                    // bits 2 and 6 set give 0.
                    for (int k = 0; k < 9; k++)
                    {
                        if (currentPuzzle.markup[i, j, k] == 1)
                        {
                            if (found) 
                            {
                                foundValue = 0; 
                                break;
                            }
                            foundValue = k+1;
                            found = true;
                        }
                    }

                    if (foundValue > 0)
                    {
                        // Written straight into the model and mesh, not through InsertNumber, so
                        // these digits get no undo entry, no completion flash and no autosave
                        // count. CellNumberSetNumber also clears the cell's notes.
                        currentPuzzle.current[i, j] = foundValue;
                        CellNumberSetNumber(i, j, foundValue);
                    }
                }
            }

            if (foundAllYes)
            {
                // This second pass removes the digits just placed from the notes of their row,
                // column and region.
                DoAutoMarkup();
            }
        }
    }

    /// <summary>
    /// Called when the player leaves the gameplay screen: closes the combinations window and
    /// returns all cage sum labels to the pool.
    /// </summary>
    public void OnLeftGameplayMenu()
    {
        HideCombinationsWindow(true);

        if (poolKillerSums != null)
        {
            poolKillerSums.DespawnAll();
        }
    }

    /// <summary>
    /// Star index for GetCurrentBitStore: won selects the first-star store, and completed the
    /// second-star store.
    /// </summary>
    public enum saves { won = 0, completed = 1 }

    /// <summary>
    /// Picks the save bit store for the current level set, type and difficulty; starNo 0 gives the
    /// first-star store and any other value the second. PuzzleWon sets bit (packNo − 1) * 100 +
    /// levelNo. Pairs with no store are logged and return null.
    /// </summary>
    public BitStore GetCurrentBitStore(int starNo = 0)
    {
        if (puzzleSetup.levelSet == 0)
        {
            if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku9x9)
            {
                switch (puzzleSetup.difficulty)
                {
                    case PuzzleSetup.Difficulty.Easiest: return starNo == 0 ? Globals.savegame.bit9x9VeryEasy1 : Globals.savegame.bit9x9VeryEasy2;
                    case PuzzleSetup.Difficulty.Easier: return starNo == 0 ? Globals.savegame.bit9x9Easy1 : Globals.savegame.bit9x9Easy2;
                    case PuzzleSetup.Difficulty.Medium: return starNo == 0 ? Globals.savegame.bit9x9Medium1 : Globals.savegame.bit9x9Medium2;
                    case PuzzleSetup.Difficulty.Harder: return starNo == 0 ? Globals.savegame.bit9x9Hard1 : Globals.savegame.bit9x9Hard2;
                    case PuzzleSetup.Difficulty.Hardest: return starNo == 0 ? Globals.savegame.bit9x9VeryHard1 : Globals.savegame.bit9x9VeryHard2;
                }
            }

            if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
            {
                switch (puzzleSetup.difficulty)
                {
                    case PuzzleSetup.Difficulty.Easiest: return starNo == 0 ? Globals.savegame.bit6x6Easy1 : Globals.savegame.bit6x6Easy2;
                    case PuzzleSetup.Difficulty.Medium: return starNo == 0 ? Globals.savegame.bit6x6Medium1 : Globals.savegame.bit6x6Medium2;
                    case PuzzleSetup.Difficulty.Hardest: return starNo == 0 ? Globals.savegame.bit6x6Hard1 : Globals.savegame.bit6x6Hard2;
                }
            }

            if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Wordoku)
            {
                switch (puzzleSetup.difficulty)
                {
                    case PuzzleSetup.Difficulty.Easiest: return starNo == 0 ? Globals.savegame.bitWordEasy1 : Globals.savegame.bitWordEasy2;
                    case PuzzleSetup.Difficulty.Medium: return starNo == 0 ? Globals.savegame.bitWordMedium1 : Globals.savegame.bitWordMedium2;
                    case PuzzleSetup.Difficulty.Hardest: return starNo == 0 ? Globals.savegame.bitWordHard1 : Globals.savegame.bitWordHard2;
                }
            }

            if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
            {
                switch (puzzleSetup.difficulty)
                {
                    case PuzzleSetup.Difficulty.Easiest: return starNo == 0 ? Globals.savegame.bitKillerEasy1 : Globals.savegame.bitKillerEasy2;
                    case PuzzleSetup.Difficulty.Medium: return starNo == 0 ? Globals.savegame.bitKillerMedium1 : Globals.savegame.bitKillerMedium2;
                    case PuzzleSetup.Difficulty.Hardest: return starNo == 0 ? Globals.savegame.bitKillerHard1 : Globals.savegame.bitKillerHard2;
                }
            }
        }
        else if (puzzleSetup.levelSet == 1) // Second levelset
        {
            if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku9x9)
            {
                switch (puzzleSetup.difficulty)
                {
                    case PuzzleSetup.Difficulty.Easiest: return starNo == 0 ? Globals.savegame.bit9x9VeryEasy1_P : Globals.savegame.bit9x9VeryEasy2_P;
                    case PuzzleSetup.Difficulty.Easier: return starNo == 0 ? Globals.savegame.bit9x9Easy1_P : Globals.savegame.bit9x9Easy2_P;
                    case PuzzleSetup.Difficulty.Medium: return starNo == 0 ? Globals.savegame.bit9x9Medium1_P : Globals.savegame.bit9x9Medium2_P;
                    case PuzzleSetup.Difficulty.Harder: return starNo == 0 ? Globals.savegame.bit9x9Hard1_P : Globals.savegame.bit9x9Hard2_P;
                    case PuzzleSetup.Difficulty.Hardest: return starNo == 0 ? Globals.savegame.bit9x9VeryHard1_P : Globals.savegame.bit9x9VeryHard2_P;
                }
            }

            if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
            {
                switch (puzzleSetup.difficulty)
                {
                    case PuzzleSetup.Difficulty.Easiest: return starNo == 0 ? Globals.savegame.bit6x6Easy1_P : Globals.savegame.bit6x6Easy2_P;
                    case PuzzleSetup.Difficulty.Medium: return starNo == 0 ? Globals.savegame.bit6x6Medium1_P : Globals.savegame.bit6x6Medium2_P;
                    case PuzzleSetup.Difficulty.Hardest: return starNo == 0 ? Globals.savegame.bit6x6Hard1_P : Globals.savegame.bit6x6Hard2_P;
                }
            }

            if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Wordoku)
            {
                switch (puzzleSetup.difficulty)
                {
                    case PuzzleSetup.Difficulty.Easiest: return starNo == 0 ? Globals.savegame.bitWordEasy1_P : Globals.savegame.bitWordEasy2_P;
                    case PuzzleSetup.Difficulty.Medium: return starNo == 0 ? Globals.savegame.bitWordMedium1_P : Globals.savegame.bitWordMedium2_P;
                    case PuzzleSetup.Difficulty.Hardest: return starNo == 0 ? Globals.savegame.bitWordHard1_P : Globals.savegame.bitWordHard2_P;
                }
            }

            if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
            {
                switch (puzzleSetup.difficulty)
                {
                    case PuzzleSetup.Difficulty.Easiest: return starNo == 0 ? Globals.savegame.bitKillerEasy1_P : Globals.savegame.bitKillerEasy2_P;
                    case PuzzleSetup.Difficulty.Medium: return starNo == 0 ? Globals.savegame.bitKillerMedium1_P : Globals.savegame.bitKillerMedium2_P;
                    case PuzzleSetup.Difficulty.Hardest: return starNo == 0 ? Globals.savegame.bitKillerHard1_P : Globals.savegame.bitKillerHard2_P;
                }
            }
        }

        Globals.Log("Add bitstore for mode");

        Globals.Log("Error, no bitstore found");
        return null;
    }

    /// <summary>
    /// Stores the clock in seconds under type, difficulty, pack and level.
    /// </summary>
    void SaveCurrentTime()
    {
        int sudoType = (int)puzzleSetup.sudokuType;
        int difficulty = (int)puzzleSetup.difficulty;

        Globals.savegame.SavePuzzleTime(sudoType, difficulty, puzzleSetup.packNo, puzzleSetup.levelNo, timerGame.GetClockSeconds());
    }

    /// <summary>
    /// Best time for the current puzzle; PuzzleWon treats values below 1 as no time recorded.
    /// </summary>
    int LoadCurrentTime(NorvitiaSave.SaveType saveType)
    {
        int sudoType = (int)puzzleSetup.sudokuType;
        int difficulty = (int)puzzleSetup.difficulty;

        return Globals.savegame.LoadPuzzleTime(sudoType, difficulty, puzzleSetup.packNo, puzzleSetup.levelNo, saveType);
    }

    /// <summary>
    /// Uses the current type and difficulty but the caller's pack and level, so callers can read
    /// times of other levels in the same mode.
    /// </summary>
    public int LoadLevelTime(int pack, int level, NorvitiaSave.SaveType saveType)
    {
        int sudoType = (int)puzzleSetup.sudokuType;
        int difficulty = (int)puzzleSetup.difficulty;

        return Globals.savegame.LoadPuzzleTime(sudoType, difficulty, pack, level, saveType);
    }

    // Requires puzzleSetup.packNo and puzzleSetup.levelNo to be correct
    public int GetCurrentLevelNo()
    {
        // Example: pack 3, level 5 gives 2 * 100 + 5 = 205.
        int levelNo = (puzzleSetup.packNo - 1) * 100 + puzzleSetup.levelNo;

        if (puzzleSetup.levelSet == 1)
        {
            // Level set 1 starts at pack 10, so pack 10, level 3 gives 1003 − 900 = 103 and the
            // second file's entries follow on from the first set's numbering offset.
            levelNo -= 900;
        }

        return levelNo;
    }

    /// <summary>
    /// Reads a Wordoku file of ';'-separated entries, each with comma-separated fields: word
    /// letters, solution digits and given digits. Fills currentPuzzle and builds
    /// currentWordoku.letters so the word's letters sit on the board's main diagonal. A parse
    /// error, a short file, a missing entry or an unusable word all end in false.
    /// </summary>
    bool LoadWordokuLevel(string levelPack, int puzzleNo)
    {
        bool returnvalue = false;
        try
        {
            // Loads a string
            int numColumns = puzzleSetup.width,
                numRows = puzzleSetup.height;

            currentWordoku = new WordokuGameData();

            string levels = Globals.norvitiaPlatform.ReadFile(levelPack);
            

            // Files under 100 characters are rejected before any parsing.
            if (levels == null || levels.Length < 100)
            {
                return false;
            }

            currentPuzzle = new CurrentPuzzle();
            currentPuzzle.width = numColumns;
            currentPuzzle.height = numRows;
            currentPuzzle.regionWidth = puzzleSetup.regionWidth;
            currentPuzzle.regionHeight = puzzleSetup.regionHeight;
            currentPuzzle.original = new int[currentPuzzle.width, currentPuzzle.height];
            currentPuzzle.correct = new int[currentPuzzle.width, currentPuzzle.height];
            currentPuzzle.current = new int[currentPuzzle.width, currentPuzzle.height];

            currentPuzzle.markup = new int[currentPuzzle.width, currentPuzzle.height, currentPuzzle.numberCount];
            currentPuzzle.wasMarkupChanged = new bool[currentPuzzle.width, currentPuzzle.height];

            // Empty pieces are removed, so puzzleNo counts only non-empty entries.
            var result = levels.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            if (result != null && result.Length > puzzleNo)
            {
                var level = result[puzzleNo];

                // Entries of 10 characters or fewer are skipped, which leaves returnvalue false.
                if (level != null && level.Length > 10)
                {
                    var part = level.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    var letters = part[0];
                    var correct = part[1];
                    var original = part[2];

                    int charId = 0;
                    char ch = ' ';

                    int j = 0;
                    int i = 0;
                    do
                    {
                        // Fill order: i advances first and wraps at height, then j steps. With
                        // height 9, character 0 lands in correct[0, 0], character 1 in correct[0,
                        // 1] and character 9 in correct[1, 0]. The loop ends once j reaches width.
                        ch = correct[charId];
                        if(Char.IsNumber(ch))
                        {
                            // Subtracting 48, the code of '0', turns a digit character into its
                            // value: '7' gives 7.
                            currentPuzzle.correct[j, i] = (int)ch - 48;
                        }
                        else
                        {
                            // A non-digit aborts the load; the catch below turns it into false.
                            throw new Exception("This is not a valid number");
                        }
                        i++;
                        if (i >= currentPuzzle.height)
                        {
                            i = 0;
                            j++;
                        }
                        charId++;

                    } while (j < currentPuzzle.width && i < currentPuzzle.height);

                    charId = 0;
                    j = 0;
                    i = 0;

                    do
                    {
                        ch = original[charId];
                        if (Char.IsNumber(ch))
                        {
                            // Givens also seed current, with 0 marking an empty cell.
                            currentPuzzle.original[j, i] = (int)ch - 48;
                            currentPuzzle.current[j, i] = (int)ch - 48;
                        }
                        else
                        {
                            throw new Exception("This is not a valid number");
                        }
                        i++;
                        if (i >= currentPuzzle.height)
                        {
                            i = 0;
                            j++;
                        }
                        charId++;

                    } while (j < currentPuzzle.width && i < currentPuzzle.height);


                    // Letters are processed only when kTools.IsValidString accepts them; otherwise
                    // returnvalue stays false and the load fails.
                    if(Norvitia.kTools.IsValidString(letters, 3))
                    {
                        letters = letters.Trim();

                        // Get all the different letters in Wordoku.letters
                        int lettersLength = 9;
                        // Nine letter slots, one per digit.
                        currentWordoku.letters = new char[lettersLength];
                        currentWordoku.numbers = new int[lettersLength];

                        // The loop below takes the distinct characters of the word in order. A
                        // word with more than nine distinct characters makes letterCount reach 9,
                        // so the next write throws and the load ends in false.
                        int letterCount = 0;
                        // add the first 9 letters, skip double letters
                        for (int k = 0; k < letters.Length; k++)
                        {
                            bool isDouble = false;
                            for (int l = 0; l < currentWordoku.letters.Length; l++)
                            {
                                // Unfilled slots still hold the default char value, so comparing
                                // against all nine slots only matches letters already taken.
                                if (letters[k] == currentWordoku.letters[l])
                                {
                                    isDouble = true;
                                    break;
                                }
                            }

                            if (!isDouble)
                            {
                                currentWordoku.letters[letterCount] = letters[k];
                                letterCount++;
                            }
                        }

                        // Seeding with the solution's first cell makes the filler letters repeat
                        // on every load of the same puzzle.
                        System.Random rand = new System.Random(currentPuzzle.correct[0,0]);
                        // Fill in the rest of the letters randomly, using the start number of the puzzle as seed
                        // This fills out all the rest unused cells in Wordoku.letters array (empty cells = '.')
                        if (letterCount < lettersLength)
                        {
                            bool isAdded = false;
                            char theChar = ' ';
                            for (int i2 = letterCount; i2 < lettersLength; i2++)
                            {
                                do
                                {
                                    isAdded = false;
                                    // Next's upper bound is exclusive, so the result is a code
                                    // from 'a' to 'z'.
                                    theChar = (char)(rand.Next(97, 123)); // random number between 97 and 122 (characters a-z)

                                    // check if char already exists
                                    for (int k = 0; k < letterCount; k++)
                                    {
                                        // Redraws until the letter differs from every letter
                                        // chosen so far.
                                        if (theChar == currentWordoku.letters[k])
                                        {
                                            isAdded = true;
                                            break;
                                        }
                                    }
                                }
                                while (isAdded);
                                currentWordoku.letters[letterCount] = theChar;
                                letterCount++;
                            }
                        }
                        // At this point we should have a char array of length 9 that contains 1 instance of each of all the 9 letters

                        // Create a copy of the Wordoku.letters char array
                        char[] tempLetters = new char[lettersLength];
                        // tempLetters is a working copy. Each letter is replaced with '.' once it
                        // is placed, so it is used at most once.
                        for (int k = 0; k < lettersLength; k++)
                        {
                            tempLetters[k] = currentWordoku.letters[k];
                        }

                        // reset letterCount and the Wordoku.letters char array
                        letterCount = 0;
                        // '.' marks a digit that has no letter yet.
                        for (int k = 0; k < lettersLength; k++)
                        {
                            currentWordoku.letters[k] = '.';
                        }

                        // fill with diagonal letters in Wordoku.letters
                        for (int k = 0; k < lettersLength; k++)
                        {
                            // Puts the k-th word letter on the digit at diagonal cell (k, k).
                            // Example: if the word starts with 's' and correct[0, 0] is 4,
                            // letters[3] becomes 's', so every 4 shows as S. Reading letters[k]
                            // for k up to 8 throws when the trimmed word has fewer than nine
                            // characters, which ends in false.
                            for (int l = 0; l < lettersLength; l++)
                            {
                                if (letters[k] == tempLetters[l] && tempLetters[l] != '.')
                                {
                                    currentWordoku.letters[currentPuzzle.correct[k, k] - 1] = tempLetters[l];
                                    tempLetters[l] = '.';
                                    letterCount++;
                                }
                            }
                        }

                        // Fill in the rest
                        for (int k = 0; k < lettersLength; k++)
                        {
                            // Digits without a diagonal letter take the leftover letters in order.
                            if (currentWordoku.letters[k] == '.') // if this cell is still not filled in
                            {
                                for (int l = 0; l < lettersLength; l++)
                                {
                                    if (tempLetters[l] != '.')
                                    {
                                        currentWordoku.letters[k] = tempLetters[l];
                                        tempLetters[l] = '.';
                                        break;
                                    }
                                }
                            }
                        }
                        returnvalue = true;
                    }

                }
            }
        }
        catch (Exception)
        {
            return false;
        }

        if (returnvalue) return true;
        return false;
    }

    /// <summary>
    /// Reads a Killer file of ';'-separated entries with comma-separated fields: [1] solution
    /// digits, [2] one cage code per cell, [3] two sum digits per cell. Builds currentPuzzle,
    /// builds the cages by flood fill with one pooled sum label per cage, then lets KillerPuzzle
    /// finish its bookkeeping. A missing field or any other exception returns false.
    /// </summary>
    bool LoadKillerLevel(string levelPack, int puzzleNo)
    {
        bool returnvalue = false;
        try
        {
            int numColumns = puzzleSetup.width,
                numRows = puzzleSetup.height;

            string levels = Globals.norvitiaPlatform.ReadFile(levelPack);

            // Short files are rejected before parsing.
            if (levels == null || levels.Length < 100)
            {
                return false;
            }

            currentPuzzle = new CurrentPuzzle();
            currentPuzzle.width = numColumns;
            currentPuzzle.height = numRows;
            currentPuzzle.regionWidth = puzzleSetup.regionWidth;
            currentPuzzle.regionHeight = puzzleSetup.regionHeight;
            currentPuzzle.original = new int[currentPuzzle.width, currentPuzzle.height];
            currentPuzzle.correct = new int[currentPuzzle.width, currentPuzzle.height];
            currentPuzzle.current = new int[currentPuzzle.width, currentPuzzle.height];

            currentPuzzle.markup = new int[currentPuzzle.width, currentPuzzle.height, currentPuzzle.numberCount];
            currentPuzzle.wasMarkupChanged = new bool[currentPuzzle.width, currentPuzzle.height];

            var result = levels.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            if (result != null && result.Length > puzzleNo)
            {
                var level = result[puzzleNo];

                if (level != null && level.Length > 5)
                {
                    var part = level.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (part != null && part.Length > 1)
                    {
                        currentKiller = new KillerPuzzle();

                        var correct = part[1]; // correct numbers in one string
                        var cage = part[2]; // cage numbers (which cage) in one string
                        var sums = part[3]; // cage sum numbers

                        // Parse correct numbers
                        int j = 0;
                        int i = 0;

                        // Unlike LoadLevel and LoadWordokuLevel, x (j) advances first here: with
                        // width 9, character 10 lands in correct[1, 1].
                        for (int k = 0; k < correct.Length; k++)
                        {
                            currentPuzzle.correct[j, i] = Norvitia.kTools.TryParseInt(correct[k].ToString());
                            j++;
                            if (j >= puzzleSetup.width)
                            {
                                j = 0;
                                i++;
                            }
                        }

                        // Parse which cage a cell belongs to
                        int[,] tempCageNumbers = new int[MaxNumColumns, MaxNumRows]; // Just a temp check that will be wiped
                        // Scratch grid of cage codes, 9x9 and 0 by default. Visited cells are set
                        // to -1, so each cell joins exactly one cage.
                        j = 0; i = 0;
                        currentKiller.cages = new List<Cage>();

                        for (int k = 0; k < cage.Length; k++)
                        {
                            tempCageNumbers[j, i] = Norvitia.kTools.TryParseInt(cage[k].ToString());
                            j++;
                            if (j >= puzzleSetup.width)
                            {
                                j = 0;
                                i++;
                            }
                        }

                        // The pool is looked up once; later loads despawn every old label so the
                        // same instances are reused.
                        if (poolKillerSums == null)
                        {
                            poolKillerSums = PoolManager.Pools["Killer Sums"];
                        }
                        else
                        {
                            poolKillerSums.DespawnAll();
                        }

                        // Iterate through and insert all cages
                        int cageId = 0;

                        // Row-by-row scan: each cell not yet claimed starts a cage. A cage's first
                        // cell is therefore the leftmost cell of its topmost row, and that cell's
                        // slot in the sums field supplies the cage sum.
                        for (i = 0; i < MaxNumRows; i++)
                        {
                            for (j = 0; j < MaxNumColumns; j++)
                            {
                                // If there is a cell and the newCageId number is set
                                if (tempCageNumbers[j, i] > -1)
                                {
                                    List<int[]> cagelist = new List<int[]>();
                                    int tempX = j, tempY = i;

                                    // Cells join a cage only when orthogonally connected and
                                    // carrying this same code; the code also picks the cage color.
                                    // Two separate areas with the same code become two cages.
                                    int newCageId = tempCageNumbers[j, i];

                                    // Create the cage
                                    Cage cagePiece = new Cage();
                                    cagePiece.cells = new List<CageCell>();
                                    // Ids are handed out in scan order and match the cage's
                                    // position in currentKiller.cages.
                                    cagePiece.id = cageId;
                                    cageId++;

                                    // Set color of the cage
                                    cagePiece.color = GetKillerColor(newCageId);

                                    // create sum
                                    int sumIndex = puzzleSetup.width * tempY + tempX + 1;
                                    // Index of the cell's two sum characters. Example for cell (2,
                                    // 1) on width 9: 9 * 1 + 2 + 1 = 12, minus 1 is 11, times 2 is
                                    // 22, so characters 22 and 23 are read.
                                    sumIndex--;
                                    sumIndex *= 2;

                                    cagePiece.sum = Norvitia.kTools.TryParseInt("" + sums[sumIndex] + sums[sumIndex + 1]);

                                    // Spawn sum object
                                    Transform thetrans = poolKillerSums.Spawn(prefabKillerSum);
                                    thetrans.parent = transKillerSumsParent;
                                    thetrans.localScale = Vector3.one;

                                    KillerSumBehavior killersumbeh = thetrans.GetComponent<KillerSumBehavior>();
                                    killersumbeh.textSum.text = "" + (cagePiece.sum);
                                    killersumbeh.textSum.Commit();

                                    // Places the label up and left of the cell centre. For cell
                                    // (0, 0): −319 + 35.6 floors to −284, minus 33 is −317; 319 −
                                    // 35.6 floors to 283, plus 27 is 310. Z −1 keeps it in front
                                    // of the board.
                                    killersumbeh.trans.localPosition = new Vector3(Mathf.Floor(-319f + tempX * CellPixelSize + HalfCellPixelSize) - 33f, Mathf.Floor(319f - tempY * CellPixelSize - HalfCellPixelSize) + 27f, 0f);
                                    killersumbeh.trans.SetZ(-1f);
                                    killersumbeh.cellx = tempX;
                                    killersumbeh.celly = tempY;

                                    cagePiece.sumObject = killersumbeh;

                                    cagelist.Add(new int[] { tempX, tempY });
                                    // The start cell is marked before the fill, so it is never
                                    // queued twice.
                                    tempCageNumbers[tempX, tempY] = -1;

                                    // Breadth-first fill with cagelist as a queue. The head cell
                                    // joins the cage, then its neighbours at y − 1, x + 1, y + 1
                                    // and x − 1 are queued if they carry newCageId, and each is
                                    // marked −1 as it is queued.
                                    while (cagelist.Count > 0)
                                    {
                                        tempX = cagelist[0][0];
                                        tempY = cagelist[0][1];
                                        cagePiece.cells.Add(new CageCell(tempX, tempY));

                                        tempY--;
                                        if (tempY >= 0 && tempY < puzzleSetup.height && tempCageNumbers[tempX, tempY] == newCageId)
                                        {
                                            cagelist.Add(new int[] { tempX, tempY });
                                            tempCageNumbers[tempX, tempY] = -1;
                                        }
                                        // Each neighbour test starts again from the queue head
                                        // because the previous test moved tempX or tempY.
                                        tempX = cagelist[0][0];tempY = cagelist[0][1];
                                        tempX++;
                                        if (tempX >= 0 && tempX < puzzleSetup.width && tempCageNumbers[tempX, tempY] == newCageId)
                                        {
                                            cagelist.Add(new int[] { tempX, tempY });
                                            tempCageNumbers[tempX, tempY] = -1;
                                        }
                                        tempX = cagelist[0][0];tempY = cagelist[0][1];
                                        tempY++;
                                        if (tempY >= 0 && tempY < puzzleSetup.height && tempCageNumbers[tempX, tempY] == newCageId)
                                        {
                                            cagelist.Add(new int[] { tempX, tempY });
                                            tempCageNumbers[tempX, tempY] = -1;
                                        }
                                        tempX = cagelist[0][0];tempY = cagelist[0][1];
                                        tempX--;
                                        if (tempX >= 0 && tempX < puzzleSetup.width && tempCageNumbers[tempX, tempY] == newCageId)
                                        {
                                            cagelist.Add(new int[] { tempX, tempY });
                                            tempCageNumbers[tempX, tempY] = -1;
                                        }

                                        // Dequeues the head; the fill ends when no matching
                                        // neighbour is left.
                                        cagelist.RemoveAt(0);
                                    }

                                    currentKiller.cages.Add(cagePiece);
                                }
                            }
                        }

                        // Called once after the last cage is added, so both calls see the complete
                        // cage list.
                        currentKiller.UpdateCageIndices();
                        currentKiller.CalculateCombinations();

                        returnvalue = true;
                    }
                }
            }
        }
        catch (Exception)
        {
            return false;
        }

        if (returnvalue)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Maps a cage code to a color by gameplay color scheme: schemes 0, 3 and 5 share one palette,
    /// 1 and 4 another, and 2 and 6 a third. Codes outside 1–7, or other schemes, are logged and
    /// get a random color, so such cages look different on each load.
    /// </summary>
    Color GetKillerColor(int colorCode)
    {
        if (Globals.savegame.colorSchemeGameplay == 0 || Globals.savegame.colorSchemeGameplay == 3 || Globals.savegame.colorSchemeGameplay == 5) // White bg
        {
            switch (colorCode)
            {
                case 1: return kTools.RGBA(200, 150, 70);
                case 2: return kTools.RGBA(230, 210, 185); 
                case 3: return kTools.RGBA(235, 150, 0);
                case 4: return kTools.RGBA(120, 160, 20); 
                case 5: return kTools.RGBA(150, 200, 150); 
                case 6: return kTools.RGBA(100, 100, 200); 
                case 7: return kTools.RGBA(100, 100, 100); 
            }
        }
        else if (Globals.savegame.colorSchemeGameplay == 1 || Globals.savegame.colorSchemeGameplay == 4) // Paper bg
        {
            switch (colorCode)
            {
                case 1: return kTools.RGBA(135, 130, 100);
                case 2: return kTools.RGBA(245, 240, 195); 
                case 3: return kTools.RGBA(225, 195, 110); 
                case 4: return kTools.RGBA(195, 120, 65); 
                case 5: return kTools.RGBA(160, 160, 160); 
                case 6: return kTools.RGBA(100, 100, 200); 
                case 7: return kTools.RGBA(100, 100, 100); 
            }
        }
        else if (Globals.savegame.colorSchemeGameplay == 2 || Globals.savegame.colorSchemeGameplay == 6) // Pink bg
        {
            switch (colorCode)
            {
                case 1: return kTools.RGBA(195, 180, 130); 
                case 2: return kTools.RGBA(150, 140, 80);
                case 3: return kTools.RGBA(225, 220, 200); 
                case 4: return kTools.RGBA(180, 155, 180); 
                case 5: return kTools.RGBA(185, 145, 70);
                case 6: return kTools.RGBA(100, 100, 200); 
                case 7: return kTools.RGBA(100, 100, 100); 
            }
        }
        
        Globals.Log("Warning, too high or invalid color code in GetKillerColor()");
        return new Color(kTools.Random(0, 255) / 255f, kTools.Random(0, 255) / 255f, kTools.Random(0, 255) / 255f);
    }

    /// <summary>
    /// Reads the 9x9 or 6x6 text format. It finds the first occurrence of the entry label (puzzleNo
    /// followed by a space), reads width * height solution digits after it, skips ahead, then reads
    /// the same number of given digits. Returns false on a short file or a bad character.
    /// </summary>
    bool LoadLevel(string levelPack, int puzzleNo)
    {
        bool returnvalue = false;
        try
        {
            int numColumns = puzzleSetup.width,
                numRows = puzzleSetup.height;

            string levels = Globals.norvitiaPlatform.ReadFile(levelPack);

            if (levels == null || levels.Length < 10)
            {
                return false;
            }

            currentPuzzle = new CurrentPuzzle();
            currentPuzzle.width = numColumns;
            currentPuzzle.height = numRows;
            currentPuzzle.regionWidth = puzzleSetup.regionWidth;
            currentPuzzle.regionHeight = puzzleSetup.regionHeight;
            currentPuzzle.original = new int[currentPuzzle.width, currentPuzzle.height];
            currentPuzzle.correct = new int[currentPuzzle.width, currentPuzzle.height];
            currentPuzzle.current = new int[currentPuzzle.width, currentPuzzle.height];

            currentPuzzle.markup = new int[currentPuzzle.width, currentPuzzle.height, currentPuzzle.numberCount];
            currentPuzzle.wasMarkupChanged = new bool[currentPuzzle.width, currentPuzzle.height];

            
            // Example: puzzleNo 205 searches for "205 " and starts reading right after those four
            // characters.
            int index = levels.IndexOf(puzzleNo + " ");
            index += (puzzleNo + " ").ToString().Length;
            char ch = ' ';

            // CORRECT
            int j = 0;
            int i = 0;
            // Same order as the Wordoku loader: i wraps at height before j steps.
            do
            {
                ch = levels[index];
                if (Char.IsNumber(ch))
                {
                    currentPuzzle.correct[j, i] = (int)ch - 48;
                }
                else if (ch == 'A' || ch == 'B' || ch == 'C' || ch == 'D' || ch == 'E' || ch == 'F')
                {
                    // Letters A to F are only logged, and the cell stays 0.
                    UnityEngine.Debug.Log("Need to fill in abcdef letters");
                }
                else
                {
                    throw new Exception("This is not a valid number: " + ch);
                }
                i++;
                if (i >= currentPuzzle.height)
                {
                    i = 0;
                    j++;
                }
                index++;

            } while (j < currentPuzzle.width && i < currentPuzzle.height);

            // ORIGINAL
            index += (puzzleNo + " ").ToString().Length + 2;
            // The index was just advanced past the solution by the label length plus two; for
            // puzzleNo 12 that skips 3 + 2 = 5 characters before the givens.
            j = 0; i = 0;

            do
            {
                ch = levels[index];
                if (Char.IsNumber(ch))
                {
                    currentPuzzle.original[j, i] = (int)ch - 48;
                    currentPuzzle.current[j, i] = (int)ch - 48;
                }
                else if (ch == 'A' || ch == 'B' || ch == 'C' || ch == 'D' || ch == 'E' || ch == 'F')
                {
                    Globals.Log("Need to fill in abcdef letters");
                }
                else
                {
                    throw new Exception("This is not a valid number: " + ch);
                }
                i++;
                if (i >= currentPuzzle.height)
                {
                    i = 0;
                    j++;
                }
                index++;

            } while (j < currentPuzzle.width && i < currentPuzzle.height);

            returnvalue = true;
        }
        catch (Exception)
        {
            return false;
        }

        if (returnvalue) { return true; }
        return false;
    }

    /// <summary>
    /// Copies the model onto the meshes: givens in their default color, player digits in
    /// ColorManualNumber, empties blank. It then applies the color theme and runs a full
    /// UpdatePuzzleBoard, which can also register a win on a fully solved board.
    /// </summary>
    public void FillVisualBoardBeforePlay()
    {
        for (int y = 0; y < currentPuzzle.height; y++)
        {
            for (int x = 0; x < currentPuzzle.width; x++)
            {
                // Where no original value is.. put in the number, and color it with manual color
                if (currentPuzzle.original[x, y] == 0)
                {
                    if (currentPuzzle.current[x, y] != 0)
                    {
                        CellNumberSetNumber(x, y, currentPuzzle.current[x, y]);
                        CellNumberColor(x, y, ColorManualNumber);
                    }
                    else
                    {
                        CellNumberSetNumber(x, y, string.Empty);
                    }
                }
                else // .. only put in the original value. Doesn't need to be colored because default is original color
                {
                    CellNumberSetNumber(x, y, currentPuzzle.original[x, y]);
                }
                CellNumberCommit(x, y);
            }
        }

        // Change to correct color theme
        HelperBoardStretch.ChangeColorTheme();
        UpdatePuzzleBoard(true);
        // Button 0 and the selection color come from the theme set by
        // HelperBoardStretch.ChangeColorTheme just above, so the order matters.
        Globals.menuGameplay.buttonsNumbers[0].color = HelperBoardStretch.currentColorButtons;
        for (int i = 0; i < 9; i++)
        {
            numberButtons[i].UpdateMarkings();
        }

        ColorCellSelectedColor = HelperBoardStretch.currentColorMarker;
    }

    /// <summary>
    /// Blanks all 81 number meshes regardless of puzzle size; the model is untouched.
    /// </summary>
    public void ClearComplete9x9Board()
    {
        for (int y = 0; y < MaxNumRows; y++)
        {
            for (int x = 0; x < MaxNumColumns; x++)
            {
                CellNumberSetNumber(x, y, string.Empty);
                CellNumberCommit(x, y);
            }
        }
    }

    /// <summary>
    /// Clears the board, turns auto notes off, advances pack and level through puzzleSetup, then
    /// runs Init for a fresh load; Init's result is not checked here.
    /// </summary>
    public void StartNextLevel()
    {
        ClearAllMarkups();
        ClearComplete9x9Board();

        ToggleAutoNotes(false);

        // This is because Classic Easiest - Level 1 is inserted by default, so someone can actually have the  
        // highest level in Classic Easiest and Level 1 (zero) of classic easiest is not completed, because its
        // populated as default into game!
        if (!Globals.norvitiaPlatform.IsPremiumVersion() && (Globals.gameBehavior.CurrentPlayedLevel >= Globals.norvitiaPlatform.highestFreeLevel))
        {
            Globals.gameBehavior.CurrentPlayedLevel = 0;
        }

        // levelSet follows the new pack the same way as in StartLoadLevel, with packs above 9 in
        // set 1.
        puzzleSetup.packNo = puzzleSetup.GetNextLevelPack();
        puzzleSetup.levelNo = puzzleSetup.GetNextLevel();

        // Set correct levelset depending on the level
        if (puzzleSetup.packNo > 9) puzzleSetup.levelSet = 1;
        else puzzleSetup.levelSet = 0;

        Init();
        Globals.savegame.numPuzzlesPlayed++;

        // The interstitial is shown only when the ad system instance exists.
        if (NorvitiaAdSystem.Instance != null) NorvitiaAdSystem.Instance.ShowInterstitial();
    }

    /// <summary>
    /// Puts the puzzle back to its givens. It clears win and star state, undo history and notes,
    /// redraws, optionally refills notes, and restarts the clock from zero.
    /// </summary>
    public void RestartPuzzle()
    {
        puzzleIsWon = false;
        numCorrectCells = 0;
        prevCombinationsCageId = -1;

        // Same second-star rule as Init: assists cost the star outside daily challenges.
        if (Globals.savegame.highlightInvalidNumbers || GameOptions.enableAutoMarkup)
        {
            if (!puzzleSetup.isDailyChallenge)
            {
                secondStarDisabled = true;
            }
            else
            {
                secondStarDisabled = false;
            }
        }
        else
        {
            secondStarDisabled = false;
        }

        if (Globals.gameBehavior.undoStack != null)
        {
            Globals.gameBehavior.undoStack.Clear();
        }

        ClearAllMarkups();
        for (int y = 0; y < currentPuzzle.height; y++)
        {
            for (int x = 0; x < currentPuzzle.width; x++)
            {
                currentPuzzle.current[x, y] = currentPuzzle.original[x, y];
                if (currentPuzzle.original[x, y] == 0)
                {
                    CellNumberSetNumber(x, y, string.Empty);
                }
                else
                {
                    CellNumberSetNumber(x, y, currentPuzzle.original[x, y]);
                }
                CellNumberCommit(x, y);
            }
        }
        
        if (Globals.savegame.fillNotesStart)
        {
            FillNotesOnStart();
        }
        UpdatePuzzleBoard(true);
        // Unlike Init, the clock is started and unpaused here, so it runs right away.
        InitTimer();
        UnpauseTimer();

        Globals.savegame.numPuzzlesPlayed++;

        if (NorvitiaAdSystem.Instance != null) NorvitiaAdSystem.Instance.ShowInterstitial();
    }

    /// <summary>
    /// Sets the global auto notes flag. Turning it on recomputes notes through UpdatePuzzleBoard;
    /// turning it off leaves existing notes in place.
    /// </summary>
    public void ToggleAutoNotes(bool isOn)
    {
        GameOptions.enableAutoMarkup = isOn;
        if (isOn)
        {
            UpdatePuzzleBoard(true);
        }
    }

    /// <summary>
    /// Cycles the armed digit upward: -1 goes to 1, and past the top it wraps to 0 (erase). Example
    /// on 9x9: 9 → 0 → 1; on 6x6, 6 → 0.
    /// </summary>
    public void IncreaseSelectedNumber()
    {
        int newSelectedNumber = currentSelectedNumber + 1;
        if (currentSelectedNumber == -1)
        {
            newSelectedNumber = 1;
        }
        else if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
        {
            if (newSelectedNumber > 6) newSelectedNumber = 0;
        }
        else
        {
            if (newSelectedNumber > 9) newSelectedNumber = 0;
        }
        ClickedNumberButton(newSelectedNumber);
    }

    /// <summary>
    /// Cycles downward: -1 goes to 1, and 0 wraps to 9 (6 on 6x6).
    /// </summary>
    public void DecreaseSelectedNumber()
    {
        int newSelectedNumber = currentSelectedNumber - 1;
        if (currentSelectedNumber == -1)
        {
            newSelectedNumber = 1;
        }
        else if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
        {
            if (newSelectedNumber < 0) newSelectedNumber = 6;
        }
        else
        {
            if (newSelectedNumber < 0) newSelectedNumber = 9;
        }

        ClickedNumberButton(newSelectedNumber);
    }

    /// <summary>
    /// Lowercases the key, while GetWordokuLetter uppercases for display; a match at slot i selects
    /// digit i + 1.
    /// </summary>
    public void PressedLetterInWordoku(char letter)
    {
        letter = Char.ToLower(letter);
        for (int i = 0; i < currentWordoku.letters.Length; i++)
        {
            if (letter == currentWordoku.letters[i])
            {
                ClickedNumberButton(i + 1);
            }
        }
    }

    /// <summary>
    /// Handles a digit button in both input styles. Cell-first input (savegame.inputMethod true)
    /// writes the digit into the selected cell at once. Number-first input arms or disarms the
    /// digit and tints cells holding it, and OnTap later places it. Numbers above 6 are ignored in
    /// 6x6, and -1 only disarms.
    /// </summary>
    public void ClickedNumberButton(int number)
    {
        if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6 && number > 6)
        {
            return;
        }

        if(Globals.savegame.inputMethod)
        {
            // Cell-first input does nothing without a selected cell inside the board.
            if(currentSelectedCell.x < 0 || currentSelectedCell.y < 0 || currentSelectedCell.x >= puzzleSetup.width || currentSelectedCell.y >= puzzleSetup.height)
            {
                return;
            }
        }

        // Revert previous buttons color
        if (currentSelectedNumber > -1 && currentSelectedNumber - 1 < Globals.menuGameplay.buttonsNumbers.Length)
        {
            // buttonsNumbers is indexed by the digit itself, so slot 0 is the erase button and
            // slot n is digit n.
            Globals.menuGameplay.buttonsNumbers[currentSelectedNumber].color = HelperBoardStretch.currentColorButtons;
        }

        if (number > -1 && number - 1 < Globals.menuGameplay.buttonsNumbers.Length)
        {
            if (Globals.savegame.inputMethod)
            {
                // Givens are left alone.
                if (currentPuzzle.original[(int)currentSelectedCell.x, (int)currentSelectedCell.y] < 1)
                {
                    if (currentSelectedCell.x >= 0)
                    {
                        if (currentSelectedCell.y >= 0)
                        {
                            if (currentSelectedCell.x < puzzleSetup.width)
                            {
                                if (currentSelectedCell.y < puzzleSetup.height)
                                {
                                    bool completedSet = InsertNumber((int)currentSelectedCell.x, (int)currentSelectedCell.y, number);
                                    // After a completed row, column or region, no digit is kept
                                    // for tinting. Otherwise the digit tints matching cells for
                                    // this one UpdatePuzzleBoard and is then cleared.
                                    if (completedSet)
                                    {
                                        currentSelectedNumber = -1;
                                    }
                                    else
                                    {
                                        currentSelectedNumber = number;
                                    }
                                    UpdatePuzzleBoard(false, false);
                                    currentSelectedNumber = -1;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Pressing the armed digit again disarms it.
                if (currentSelectedNumber == number)
                {
                    currentSelectedNumber = -1;
                }
                else
                {
                    currentSelectedNumber = number;
                    // Color button
                    Globals.menuGameplay.buttonsNumbers[currentSelectedNumber].color = Color.red;
                }
                // Recolors cells so those holding the armed digit stand out.
                UpdatePuzzleBoard();
            }
        }
        else // Clicked on numbers that are disabled (0 in classic and none in 6x6)
        {
            currentSelectedNumber = -1;
        }
    }

    /// <summary>
    /// region here is zero-based (the GetRegion result minus one). Returns true if any cell of the
    /// region holds number, skipping the cell at (ignoreX, ignoreY) when both are given.
    /// </summary>
    public bool CheckRegionContains(int number, int region, int ignoreX = -1, int ignoreY = -1)
    {
        int regionStartX = 0, regionStartY = 0;
        GetRegionStartPos(region, out regionStartX, out regionStartY);

        for (int i = regionStartX; i < regionStartX + currentPuzzle.regionWidth; i++)
        {
            for (int j = regionStartY; j < regionStartY + currentPuzzle.regionHeight; j++)
            {
                if (currentPuzzle.current[i, j] == number)
                {
                    if (ignoreX != -1 && ignoreY != -1 && i == ignoreX && j == ignoreY)
                        continue; // Skip this
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Input gate: no popup or gameplay menu open, a puzzle loaded, Init finished and the puzzle
    /// not won.
    /// </summary>
    public bool ReceivePuzzleClick()
    {
        if (Globals.menuGameplay.isShowingPopupMenu || Globals.menuGameplay.isShowingGameplayMenu || 
            currentPuzzle == null || !isPuzzleInitialized || puzzleIsWon)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// True when number is not in the cell's row, column or region, ignoring the cell itself; cages
    /// are not considered. The combinations window uses it to test whether a missing digit can go
    /// anywhere in a cage.
    /// </summary>
    public bool CanNumberBePlaced(int thex, int they, int number)
    {
        if (number == 0)
        {
            return false;
        }

        // Check unit
        for (int i = 0; i < currentPuzzle.width; i++)
        {
            // This scan runs along row they, varying x.
            if (i != thex && currentPuzzle.current[i, they] == number)
            {
                return false;
            }
        }

        // Check column
        for (int i = 0; i < currentPuzzle.height; i++)
        {
            if (i != they && currentPuzzle.current[thex, i] == number)
            {
                return false;
            }
        }

        // Check region
        if (CheckRegionContains(number, GetRegion(thex, they) - 1, thex, they))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Opens or refreshes the Killer combinations window for the tapped cage. Each combination
    /// stored for the cage is listed, and those that can no longer fit are wrapped in different
    /// inline codes. With updateOnly, the previous cage id is reused so the list reflects the
    /// latest board.
    /// </summary>
    void ShowCombinationsWindow(Vector2 tapPosition, bool updateOnly = false)
    {
        if (!ReceivePuzzleClick())
        {
            return;
        }

        if (puzzleSetup.sudokuType != PuzzleSetup.SudokuType.Killer)
        {
            return;
        }

        if (puzzleIsWon)
        {
            return;
        }

        try
        {
            int tapx = GetCellTapX(tapPosition.x);
            int tapy = GetCellTapY(tapPosition.y);
            // updateOnly skips the tap check because no new tap position is involved.
            if (updateOnly || (tapx > -1 && tapy > -1))
            {
                int cageId = 0;

                // if updating, use the cage id from the last update earlier
                if (updateOnly)
                {
                    cageId = prevCombinationsCageId;
                }
                else
                {
                    // A negative id means the tap hit no cage.
                    cageId = currentKiller.GetCageId(tapx, tapy);
                    if (cageId < 0)
                    {
                        return;
                    }
                }

                // Change colors
                // First change the previous cage back to normal
                if (prevCombinationsCageId > -1 && prevCombinationsCageId != cageId && prevCombinationsCageId < currentKiller.cages.Count)
                {
                    // Restores the previous cage's normal colors before another cage is tinted,
                    // and reapplies the selection highlight in cell-first input.
                    for (int i = 0; i < currentKiller.cages[prevCombinationsCageId].cells.Count; i++)
                    {
                        ColorCellNormal(currentKiller.cages[prevCombinationsCageId].cells[i].x, currentKiller.cages[prevCombinationsCageId].cells[i].y);
                        if(Globals.savegame.inputMethod)
                        {
                            CheckRevertToCellSelectionColors(currentKiller.cages[prevCombinationsCageId].cells[i].x, currentKiller.cages[prevCombinationsCageId].cells[i].y);
                        }
                    }
                }

                // Tapping the cell whose list is already shown skips the rebuild and only shows
                // the window again.
                if (currentCombinationShowing != new Vector2(tapx, tapy) || updateOnly)
                {
                    // Update combinations window text
                    if (cageId < currentKiller.cages.Count)
                    {
                        string theText = string.Empty;
                        currentCombinationWindow = Globals.menuGameplay.SpawnCombinationsWindow();
                        currentCombinationWindow.textCombinations.text = string.Empty;
                        // A combination stays plain only when both tests hold: every digit not yet
                        // in the cage fits some cage cell, and every filled cage cell holds one of
                        // its digits. Example: sum 10 over two cells with one cell holding 3
                        // leaves only 3,7 plain, provided 7 fits the other cell.
                        for (int i = 0; i < currentKiller.cages[cageId].combinations.Count; i++)
                        {
                            theText = string.Empty;
                            bool isPossible = true;
                            for (int j = 0; j < currentKiller.cages[cageId].combinations[i].Length; j++)
                            {
                                if (isPossible)
                                {
                                    // Check if the number has been entered already
                                    int comboNumber = currentKiller.cages[cageId].combinations[i][j];
                                    // Digit 0 and digits already in the cage skip the placement
                                    // test.
                                    if (comboNumber != 0 && !currentKiller.cages[cageId].CheckContainsNumber(comboNumber))
                                    {
                                        // See if any cell can contain this number
                                        bool canBePlaced = false;
                                        for (int n = 0; n < currentKiller.cages[cageId].cells.Count; n++)
                                        {
                                            if (CanNumberBePlaced(currentKiller.cages[cageId].cells[n].x, currentKiller.cages[cageId].cells[n].y, comboNumber))
                                            {
                                                canBePlaced = true;
                                                break;
                                            }
                                        }
                                        if (!canBePlaced)
                                        {
                                            isPossible = false;
                                        }
                                    }

                                    // See if cell is already filled in, and that the inserted number is one of the combination numbers
                                    if (isPossible)
                                    {
                                        for (int n = 0; n < currentKiller.cages[cageId].cells.Count; n++)
                                        {
                                            bool found = false;
                                            if (currentKiller.cages[cageId].cells[n].cellValueInt > 0)
                                            {
                                                for (int m = 0; m < currentKiller.cages[cageId].combinations[i].Length; m++)
                                                {
                                                    if (currentKiller.cages[cageId].combinations[i][m] == currentKiller.cages[cageId].cells[n].cellValueInt)
                                                    {
                                                        found = true;
                                                        break;
                                                    }
                                                }
                                            }
                                            else // if the cell didn't have a value, then this is false anyways so it doesn't matter
                                            {
                                                // Empty cells never rule a combination out.
                                                found = true;
                                            }

                                            if (!found)
                                            {
                                                isPossible = false;
                                                break;
                                            }
                                        }
                                    }
                                }

                                // Add it
                                theText += currentKiller.cages[cageId].combinations[i][j];
                                // Digits are separated by commas, with no trailing comma after the
                                // last.
                                if (j < currentKiller.cages[cageId].combinations[i].Length - 1)
                                {
                                    theText += ",";
                                }
                            }

                            if (isPossible)
                            {
                                currentCombinationWindow.textCombinations.text += theText + "\n";
                            }
                            else
                            {
                                // Impossible combinations are wrapped in a pair of inline codes so
                                // the text mesh renders them apart from possible ones.
                                currentCombinationWindow.textCombinations.text += "^c777F" + theText + "^cFFFF" + "\n";
                            }
                        }
                        currentCombinationWindow.textCombinations.Commit();
                        currentCombinationWindow.UpdateSize();

                        // A refresh keeps the cell of the original tap, so later refreshes stay on
                        // the same cage.
                        if(!updateOnly) currentCombinationShowing = new Vector2(tapx, tapy);

                        // Change colors
                        for (int i = 0; i < currentKiller.cages[cageId].cells.Count; i++)
                        {
                            ColorCellCage(currentKiller.cages[cageId].cells[i].x, currentKiller.cages[cageId].cells[i].y);
                        }

                        // Remembered so the tint can be undone and the refresh path can find the
                        // cage.
                        prevCombinationsCageId = cageId;
                    }
                }

                // Update show
                currentCombinationWindow.isShown = true;
            }
        }
        catch (Exception)
        {
            // Any failure closes the window and restores the cage colors instead of leaving a
            // half-built list.
            HideCombinationsWindow();
        }
    }

    /// <summary>
    /// Closes and despawns the window, forgets the shown cell and restores the tinted cage's
    /// colors, reapplying the selection highlight in cell-first input.
    /// </summary>
    public void HideCombinationsWindow(bool dontLowerFramerate = false)
    {
        if (currentCombinationWindow != null)
        {
            currentCombinationWindow.isShown = false;
        }
        Globals.menuGameplay.DeSpawnCombinationsWindow();

        currentCombinationShowing = new Vector2(-1, -1);

        // Revert color change
        if (prevCombinationsCageId > -1)
        {
            for (int i = 0; i < currentKiller.cages[prevCombinationsCageId].cells.Count; i++)
            {
                ColorCellNormal(currentKiller.cages[prevCombinationsCageId].cells[i].x, currentKiller.cages[prevCombinationsCageId].cells[i].y);
                if(Globals.savegame.inputMethod)
                {
                    CheckRevertToCellSelectionColors(currentKiller.cages[prevCombinationsCageId].cells[i].x, currentKiller.cages[prevCombinationsCageId].cells[i].y);
                }
            }
        }
        
        prevCombinationsCageId = -1;

        currentCombinationWindow = null;
    }

    /// <summary>
    /// Lets the player drag the combinations window. While the drag updates, a raycast from the
    /// pointer marks the window as hovered when it is hit; when the drag ends the hover is cleared.
    /// The window moves only while hovered.
    /// </summary>
    public void OnDrag(Vector2 pos, Vector2 deltaMove, KxInputComboWindow.DRAG_STATE dragState)
    {
        if (currentCombinationWindow == null)
        {
            return;
        }

        if (dragState == KxInputComboWindow.DRAG_STATE.UPDATE)
        {
            if (currentCombinationWindow != null)
            {
                // Convert to world coordinates
                Vector3 inputPoint = new Vector3(pos.x, pos.y, 0);
                Vector3 worldPoint = Globals.adminBehavior.GameCamera.ScreenToWorldPoint(inputPoint);

                // Do raycast to get message
                RaycastHit hitInfo;
                if (Physics.Raycast(worldPoint, Vector3.forward, out hitInfo))
                {
                    if (hitInfo.collider == currentCombinationWindow.GetComponent<Collider>())
                    {
                        currentCombinationWindow.OnPointerEnter();
                    }
                }
            }

        }
        else if (dragState == KxInputComboWindow.DRAG_STATE.END)
        {
            if (currentCombinationWindow.mouseOver)
            {
                currentCombinationWindow.OnPointerExit();
            }
        }


        if (currentCombinationWindow.mouseOver)
        {
            // Converts screen-pixel motion into the window's units. Example: an original width of
            // 640 on a 1280-pixel screen gives 0.5.
            float scaleSensitivity = 1f;

            if (Globals.norvitiaPlatform.screenVariation == NorvitiaPlatform.ScreenVariation.iPad)
            {
                scaleSensitivity = 1f;
            }
            else if (Globals.norvitiaPlatform.screenVariation == NorvitiaPlatform.ScreenVariation.LessThan2_3)
            {
                scaleSensitivity = (float)Globals.norvitiaPlatform.OriginalScreenHeight / (float)Globals.norvitiaPlatform.ScreenHeight;
            }
            else if (Globals.norvitiaPlatform.screenVariation == NorvitiaPlatform.ScreenVariation.iPadRetina)
            {
                scaleSensitivity = 0.5f;
            }
            else
            {
                scaleSensitivity = (float)Globals.norvitiaPlatform.OriginalScreenWidth / (float)Globals.norvitiaPlatform.ScreenWidth;
            }

            currentCombinationWindow.Drag(new Vector3(deltaMove.x, deltaMove.y, 0) * scaleSensitivity);
        }
    }

    /// <summary>
    /// Opens the combinations window unless the pointer is already over an open window, and flags
    /// the press so the tap that follows the release is ignored.
    /// </summary>
    public void OnLongPress(Vector2 pos)
    {
        if (currentCombinationWindow == null)
        {
            ShowCombinationsWindow(pos);
        }
        else
        {
            if (!currentCombinationWindow.mouseOver)
            {
                ShowCombinationsWindow(pos);
            }
        }
        hasLongPressed = true;
    }

    bool hasLongPressed = false;
    /// <summary>
    /// Cell whose combinations are listed, (-1, -1) when none; ShowCombinationsWindow compares
    /// against it to skip rebuilding.
    /// </summary>
    Vector2 currentCombinationShowing = new Vector2(-1, -1);
    CombinationWindowBehavior currentCombinationWindow = null;
    /// <summary>
    /// Counts InsertNumber calls, including note toggles, toward an autosave on every fifth call;
    /// it carries over between games.
    /// </summary>
    int forceSaveCounter = 0;

    /// <summary>
    /// Turns a tap into a cell action. A tap is dropped if this press was already handled, if
    /// ReceivePuzzleClick or a message box blocks it, if it follows a long press, or if it lands on
    /// a GUI collider. Otherwise a pending reveal fills the cell, cell-first input selects it, and
    /// number-first input places the armed digit in an empty non-given cell.
    /// </summary>
    public void OnTap(Vector2 Position)
    {
        // Clearing DidTap stops UpdateExtraTap from firing a second OnTap for the same press.
        LastTapTime = Time.time;
        DidTap = false;
        // Set after UpdateExtraTap delivered this press itself; external tap calls are ignored
        // until the mouse is pressed again.
        if (hasProcessedTap)
        {
            return;
        }

        if (!ReceivePuzzleClick())
        {
            return;
        }

        if (Globals.messageBoxBehavior.isActive)
        {
            return;
        }

        if (hasLongPressed)
        {
            hasLongPressed = false;
            return;
        }

        Vector3 inputPoint = new Vector3(Position.x, Position.y, 0);
        // GUI hits are tested with the screen camera, while OnDrag converts points with
        // GameCamera.
        Vector3 worldPoint = Globals.adminBehavior.tkCamera.ScreenCamera.ScreenToWorldPoint(inputPoint);

        if (DidHitGuiCollider(worldPoint, false))
        {
            return;
        }

        int tapx = GetCellTapX(Position.x);
        int tapy = GetCellTapY(Position.y);
        if (tapx > -1 && tapy > -1)
        {
            if (isSelectingCellForReveal)
            {
                if (currentPuzzle.current[tapx, tapy] == 0)
                {
                    // The solution digit goes through InsertNumber, so it gets an undo entry like
                    // any other move, and the second star is lost.
                    InsertNumber(tapx, tapy, currentPuzzle.correct[tapx, tapy]);
                    secondStarDisabled = true;
                }
                Globals.gameBehavior.DisableReveal();
            }
            else
            {
                if (Globals.savegame.inputMethod)
                {
                    SelectCell(tapx, tapy);
                }
                else if(currentSelectedNumber > -1 && currentPuzzle.original[tapx, tapy] == 0)
                {
                    InsertNumber(tapx, tapy, currentSelectedNumber);
                }
            }
        }
    }

    /// <summary>
    /// Raycasts along +Z against the GUI layer only, using the layer number as a bit mask. Returns
    /// true on any hit.
    /// </summary>
    private bool DidHitGuiCollider(Vector3 position, bool excludeGameGui)
    {
        if (Physics.Raycast(position, Vector3.forward, Mathf.Infinity, 1 << Globals.UNITY_LAYER_GUI))
        {
            if (excludeGameGui)
            {
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Clears the selection and hides the frame; with updateBoard true the board is redrawn so the
    /// row, column and region tint disappears.
    /// </summary>
    public void DeSelectCell(bool updateBoard)
    {
        currentSelectedCell = new Vector2(-1, -1);
        if (updateBoard)
        {
            UpdatePuzzleBoard(false); // so it can update cell selection colors
        }
        transCellSelection.gameObject.SetActive(false);
    }

    /// <summary>
    /// Selects a cell in cell-first input, and tapping the selected cell again deselects it. Places
    /// the frame around the cell and redraws with the cell's digit temporarily armed, so matching
    /// cells are tinted.
    /// </summary>
    void SelectCell(int x, int y)
    {
        if (currentSelectedCell.x == x)
        {
            if (currentSelectedCell.y == y)
            {
                DeSelectCell(true);
                return;
            }
        }

        currentSelectedCell = new Vector2(x, y);

        transCellSelection.gameObject.SetActive(true);

        // 71 and 107 approximate 640 / 9 and 640 / 6 for a 640-unit board centred on the origin.
        int cellSize = 71;
        int boardWidth = 640;
        if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
        {
            cellSize = 107;
        }
        spriteCellSelectionHor1.dimensions = new Vector2(cellSize + 10, 7);
        spriteCellSelectionHor2.dimensions = new Vector2(cellSize + 10, 7);
        spriteCellSelectionVer1.dimensions = new Vector2(7, cellSize + 10);
        spriteCellSelectionVer2.dimensions = new Vector2(7, cellSize + 10);

        int cellLeft = x * cellSize;
        cellLeft -= boardWidth / 2;
        // Rows count down from the top. Example on 9x9 for cell (2, 1): cellLeft = 142 − 320 =
        // −178 and cellTop = 8 * 71 − 320 = 248, so the top bar sits at (−143, 250).
        int cellTop = (puzzleSetup.height - y) * cellSize;
        cellTop -= boardWidth / 2;

        transCellSelectionHor1.localPosition = new Vector3(cellLeft + cellSize / 2, cellTop + 2, transCellSelectionHor1.localPosition.z);
        transCellSelectionHor2.localPosition = new Vector3(cellLeft + cellSize / 2 + 1, cellTop - cellSize - 2, transCellSelectionHor2.localPosition.z);
        transCellSelectionVer1.localPosition = new Vector3(cellLeft - 2, cellTop - cellSize / 2 - 1, transCellSelectionVer1.localPosition.z);
        transCellSelectionVer2.localPosition = new Vector3(cellLeft + cellSize + 2, cellTop - cellSize / 2, transCellSelectionVer2.localPosition.z);

        // Reads the model value, not the mesh text; 0 means no tint.
        currentSelectedNumber = CellNumberGetNumberInt(x, y);
        UpdatePuzzleBoard(false);
        currentSelectedNumber = -1;
    }

    /// <summary>
    /// The board helper returns a fractional row for the tap, which is truncated to an index, or -1
    /// when outside 0 to height. Example: 3.7 gives 3, and -0.5 gives -1.
    /// </summary>
    int GetCellTapY(float tapy)
    {
        float result = 0;
        if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku9x9 || puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Wordoku || puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
        {
            result = Globals.gameBehavior.helperBoardStretch9.GetClickCellY(tapy);
        }
        else if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
        {
            result = Globals.gameBehavior.helperBoardStretch6.GetClickCellY(tapy);
        }

        if (result >= 0 && result < currentPuzzle.height)
        {
            return (int)result;
        }
        return -1;
    }

    /// <summary>
    /// Same as GetCellTapY for columns, bounded by width.
    /// </summary>
    int GetCellTapX(float tapx)
    {
        float result = 0;
        if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku9x9 || puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Wordoku || puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
        {
            result = Globals.gameBehavior.helperBoardStretch9.GetClickCellX(tapx);
        }
        else if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
        {
            result = Globals.gameBehavior.helperBoardStretch6.GetClickCellX(tapx);
        }

        if (result >= 0 && result < currentPuzzle.width)
        {
            return (int)result;
        }

        return -1;
    }

    /// <summary>
    /// Fills every empty diagonal cell with its solution digit, which spells the Wordoku word, and
    /// costs the second star. Filled diagonal cells are left as they are.
    /// </summary>
    public void RevealWordokuWord()
    {
        for (int i = 0; i < currentPuzzle.numberCount; i++)
        {
            if (currentPuzzle.current[i,i] == 0)
            {
                InsertNumber(i, i, currentPuzzle.correct[i, i]);
                secondStarDisabled = true;
            }
        }
    }

    /// <summary>
    /// Applies one move at (x, y) and records undo. In note mode a nonzero digit toggles its note;
    /// otherwise the digit is written, or cleared when the cell already holds it, and digit 0
    /// erases. Givens, a won puzzle, and note mode with auto notes on are rejected. Returns true
    /// only when a written digit completes a row, column or region with highlightCompleteSet on.
    /// </summary>
    bool InsertNumber(int x, int y, int number) // Returns if the insertion completed a row, column or region
    {
        if (currentPuzzle.original[x, y] > 0)
        {
            return false;
        }

        if (puzzleIsWon)
        {
            return false;
        }

        if (GameOptions.markupModeOn && GameOptions.enableAutoMarkup)
        {
            return false;
        }

        UndoItem undoItem = new UndoItem();
        undoItem.x = x;
        undoItem.y = y;
        // The default undo item restores an empty cell with no notes.
        undoItem.previousNumber = 0;
        undoItem.markups = null;

        // Saves the current markups if they are turned off and auto markup is about to be enabled
        if (!Globals.menuGameplay.toggleAutoNotes.IsOn)
        {
            // The snapshot is kept only while the auto notes toggle is off; Undo uses it to bring
            // the notes back when the cell returns to empty.
            for (int i = 0; i < currentPuzzle.numberCount; i++)
            {
                if (currentPuzzle.markup[x, y, i] == 1)
                {
                    if (undoItem.markups == null)
                    {
                        undoItem.markups = new bool[currentPuzzle.numberCount];
                    }
                    undoItem.markups[i] = true;
                }
            }
        }

        bool completedSet = false;

        if (GameOptions.markupModeOn && number > 0)
        {
            // markupOnly lets RemoveMarkupUndos later mark this item to be skipped.
            undoItem.markupOnly = true;
            if (currentPuzzle.markup[x, y, number - 1] == 1)
            {
                currentPuzzle.markup[x, y, number - 1] = 0;
            }
            else
            {
                currentPuzzle.markup[x, y, number - 1] = 1;
            }

            UpdateMarkupTextField(x, y);
        }
        else
        {
            undoItem.previousNumber = currentPuzzle.current[x, y];
            // Entering the same digit again empties the cell.
            if (currentPuzzle.current[x, y] == number)
            {
                currentPuzzle.current[x, y] = 0;
            }
            else
            {
                currentPuzzle.current[x, y] = number;
            }

            if (currentPuzzle.current[x, y] > 0)
            {
                // The int overload also clears the cell's notes.
                CellNumberSetNumber(x, y, number);
                if (Globals.savegame.highlightCompleteSet)
                {
                    // CheckRegionComplete also starts the flash animation for each completed set.
                    completedSet = CheckRegionComplete(x, y);
                }
            }
            else
            {
                CellNumberSetNumber(x, y, string.Empty);
            }

            CellNumberCommit(x, y);

            // Notes are cleared in both outcomes, which covers the emptied cell; the string
            // overload does not clear notes.
            ClearMarkups(x, y);

            // Update killer sum combination window if open
            if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
            {
                if (currentCombinationWindow != null && currentCombinationWindow.isShown)
                {
                    // Refreshes the open combinations list with the new board state.
                    ShowCombinationsWindow(currentCombinationShowing, true);
                }
            }

            // This compares the model value with number, so it holds when the move left number in
            // the cell rather than toggling it off; the solution is not consulted.
            if (Globals.savegame.updateNotes && CellNumberGetNumberInt(x, y) == number) // if insertation was correct
            {
                // If this is a daily challenge, check it its options is to manually update markups.
                if ((!puzzleSetup.isDailyChallenge || puzzleSetup.dailyOptions != 1) && !GameOptions.enableAutoMarkup) // Only update if manual notes
                {
                    if (UpdateManualNotes(x, y, number))
                    {
                        // Links this item to the note items pushed by UpdateManualNotes, so Undo
                        // keeps popping until it has restored them.
                        undoItem.lastStep = false;
                    }
                }
            }

            // update the puzzlemarkup everytime you enter a number
            // lighting up numbers and things
            UpdatePuzzleBoard();
        }

        // Pushed after any note items, so Undo pops this move first.
        undoStack.Push(undoItem);
        Globals.menuGameplay.UpdateUndoButton();

        // Save every 5th insertation
        forceSaveCounter++;
        // Autosaves the game and flushes PlayerPrefs on every fifth call.
        if (forceSaveCounter >= 5)
        {
            Globals.saveManager.Save();
            PlayerPrefs.Save();
            forceSaveCounter = 0;
        }

        return completedSet;
    }

    /// <summary>
    /// Removes number from the notes of the cell's column, row and region, saving each touched
    /// cell's prior notes as an undo item. Returns true when any note was removed.
    /// </summary>
    bool UpdateManualNotes(int thex, int they, int number)
    {
        if (number == 0) return false;

        List<UndoItem> tempList = new List<UndoItem>();

        // Update column
        for (int i = 0; i < currentPuzzle.height; i++)
        {
            if (currentPuzzle.markup[thex, i, number - 1] == 1)
            {
                // The snapshot is taken before the bit is cleared, so the item holds the notes as
                // they were.
                AddManualMarkupUndoItem(tempList, thex, i, number);

                currentPuzzle.markup[thex, i, number - 1] = 0;
                currentPuzzle.wasMarkupChanged[thex, i] = true;
            }
        }

        // Update row
        for (int i = 0; i < currentPuzzle.width; i++)
        {
            if (currentPuzzle.markup[i, they, number - 1] == 1)
            {
                AddManualMarkupUndoItem(tempList, i, they, number);

                currentPuzzle.markup[i, they, number - 1] = 0;
                currentPuzzle.wasMarkupChanged[i, they] = true;
            }
        }

        // Update region
        int regionNum = GetRegion(thex, they);
        int cornerX = 0;
        int cornerY = 0;
        // GetRegion is one-based and GetRegionStartPos zero-based, hence the minus one.
        GetRegionStartPos(regionNum - 1, out cornerX, out cornerY);
        for (int i = cornerX; i < cornerX + puzzleSetup.regionWidth; i++)
        {
            for (int j = cornerY; j < cornerY + puzzleSetup.regionHeight; j++)
            {
                if (currentPuzzle.markup[i, j, number - 1] == 1)
                {
                    AddManualMarkupUndoItem(tempList, i, j, number);

                    currentPuzzle.markup[i, j, number - 1] = 0;
                    currentPuzzle.wasMarkupChanged[i, j] = true;
                }
            }
        }


        // Push all undo items to the stack
        for (int i = 0; i < tempList.Count; i++)
        {
            // Pushed in list order, so the first item, the one with lastStep true, ends up deepest
            // and is popped last, which stops Undo's chain.
            undoStack.Push(tempList[i]);
        }

        UpdateMarkupTextFields();

        if (tempList.Count > 0)
        {
            tempList.Clear();
            tempList = null;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Adds at most one undo item per cell per batch: a cell in both the row and the region of the
    /// move is recorded once, with its notes as they were before any clearing. Only the first item
    /// of the batch gets lastStep true.
    /// </summary>
    void AddManualMarkupUndoItem(List<UndoItem> tempList, int x, int y, int number)
    {
        UndoItem item = tempList.Find(theItem => theItem.x == x && theItem.y == y);
        if (item == null)
        {
            item = new UndoItem();
            item.x = x;
            item.y = y;
            item.previousNumber = 0;
            item.markups = new bool[currentPuzzle.numberCount];

            if (tempList.Count == 0)
            {
                item.lastStep = true;
            }else
            {
                item.lastStep = false;
            }

            // Save current markups
            for (int i = 0; i < currentPuzzle.numberCount; i++)
            {
                if (currentPuzzle.markup[x, y, i] == 1)
                {
                    item.markups[i] = true;
                }
            }

            tempList.Add(item);
        }
    }

    // Called on for example when turning on automarkup mode, where we dont want any undos for the automarkup changes
    public void RemoveMarkupUndos()
    {
        // Items that only toggled notes are marked to be skipped, and every item drops its note
        // snapshot, so an undo that empties a cell leaves it without notes.
        if (undoStack != null)
        {
            foreach (UndoItem item in undoStack)
            {
                if (item.markupOnly)
                {
                    item.skip = true;
                }
                item.markups = null;
            }
        }
    }

    /// <summary>
    /// Checks the row, column and region through (x, y) for being full with no repeated digit, and
    /// starts the flash for each one that is. Returns true if at least one is complete; it does not
    /// compare against the solution.
    /// </summary>
    private bool CheckRegionComplete(int x, int y)
    {
        bool[] found = new bool[currentPuzzle.numberCount];
        bool iscomplete = true;
        bool completedSet = false;
        // Check row (only if the inserted number not was 0 of course!)
        for (int i = 0; i < puzzleSetup.width; i++)
        {
            // An empty cell makes the row incomplete at once.
            if (currentPuzzle.current[i, y] == 0) 
            { 
                iscomplete = false; 
                break; 
            }

            for (int j = 1; j < currentPuzzle.numberCount + 1; j++)
            {
                if (currentPuzzle.current[i, y] == j)
                {
                    // A digit seen twice also makes the set incomplete.
                    if (found[j - 1])
                    {
                        iscomplete = false;
                        break;
                    }
                    else
                    {
                        found[j - 1] = true;
                    }
                }
            }

            if (!iscomplete) break;
        }

        if (iscomplete)
        {
            completedSet = true;
            if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
            {
                helperBoardStretch6.StartRowCompleteFlash(y, Globals.gameBehavior.currentPuzzle.width);
            }
            else
            {
                helperBoardStretch9.StartRowCompleteFlash(y, Globals.gameBehavior.currentPuzzle.width);
            }
        }

        // check column
        iscomplete = true;
        // found is reused, so it is reset before each set.
        for (int i = 0; i < currentPuzzle.numberCount; i++)
        {
            found[i] = false;
        }
        for (int j = 0; j < puzzleSetup.height; j++)
        {
            if (currentPuzzle.current[x, j] == 0) 
            { 
                iscomplete = false; 
                break; 
            }

            for (int k = 1; k < currentPuzzle.numberCount + 1; k++)
            {
                if (currentPuzzle.current[x, j] == k)
                {
                    if (found[k - 1])
                    {
                        iscomplete = false;
                        break;
                    }
                    else
                    {
                        found[k - 1] = true;
                    }
                }
            }

            if (!iscomplete) break;
        }

        if (iscomplete)
        {
            completedSet = true;
            if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
            {
                helperBoardStretch6.StartColumnCompleteFlash(x, Globals.gameBehavior.currentPuzzle.height);
            }
            else
            {
                helperBoardStretch9.StartColumnCompleteFlash(x, Globals.gameBehavior.currentPuzzle.height);
            }
        }

        // check region
        iscomplete = true;
        for (int i = 0; i < currentPuzzle.numberCount; i++)
        {
            found[i] = false;
        }
        int cornerX = 0;
        int cornerY = 0;
        GetRegionStartPos(GetRegion(x, y) - 1,  out cornerX, out cornerY);
        for (int i = cornerX; i < cornerX + currentPuzzle.regionWidth; i++)
        {
            for (int j = cornerY; j < cornerY + currentPuzzle.regionHeight; j++)
            {
                if (currentPuzzle.current[i, j] == 0)
                {
                    iscomplete = false;
                    break;
                }

                for (int k = 1; k < currentPuzzle.numberCount + 1; k++)
                {
                    if (currentPuzzle.current[i, j] == k)
                    {
                        if (found[k - 1])
                        {
                            iscomplete = false;
                            break;
                        }
                        else
                        {
                            found[k - 1] = true;
                        }
                    }
                }
            }
            if (!iscomplete) break;
        }

        if (iscomplete)
        {
            completedSet = true;
            if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
            {
                helperBoardStretch6.StartRegionCompleteFlash(cornerX, cornerY, Globals.gameBehavior.currentPuzzle.regionWidth, Globals.gameBehavior.currentPuzzle.regionHeight);
            }
            else
            {
                helperBoardStretch9.StartRegionCompleteFlash(cornerX, cornerY, Globals.gameBehavior.currentPuzzle.regionWidth, Globals.gameBehavior.currentPuzzle.regionHeight);
            }
        }

        return completedSet;
    }

    // Undos
    public bool hasUndos
    {
        get
        {
            if (undoStack != null)
            {
                return undoStack.Count > 0;
            }
            return false;
        }
    }

    /// <summary>
    /// Holds the UndoItems of the current game, newest on top; Init replaces it and RestartPuzzle
    /// clears it.
    /// </summary>
    Stack<UndoItem> undoStack;

    /// <summary>
    /// Pops one user step. Each popped item writes its previous digit back; when that leaves the
    /// cell empty, its saved notes are restored, or the notes are cleared when none were saved.
    /// Items with lastStep false chain into the next pop, so a move that pruned peer notes is
    /// undone together with those note changes.
    /// </summary>
    public void Undo()
    {
        if (undoStack != null && undoStack.Count > 0)
        {
            UndoItem undoItem = undoStack.Pop();
            // A skipped item is discarded and the next item is undone in its place.
            if (undoItem.skip)
            {
                Undo();
                Globals.menuGameplay.UpdateUndoButton();
                return;
            }

            currentPuzzle.current[undoItem.x, undoItem.y] = undoItem.previousNumber;
            if (undoItem.previousNumber > 0)
            {
                CellNumberSetNumber(undoItem.x, undoItem.y, undoItem.previousNumber);
            }
            else
            {
                CellNumberSetNumber(undoItem.x, undoItem.y, string.Empty);

                // Restore markups if they were any
                if (undoItem.markups != null)
                {
                    for (int i = 0; i < currentPuzzle.numberCount; i++)
                    {
                        if (undoItem.markups[i]) currentPuzzle.markup[undoItem.x, undoItem.y, i] = 1;
                        else currentPuzzle.markup[undoItem.x, undoItem.y, i] = 0;
                    }
                }
                else // if none was active
                {
                    for (int i = 0; i < currentPuzzle.numberCount; i++)
                    {
                        currentPuzzle.markup[undoItem.x, undoItem.y, i] = 0;
                    }
                }
                UpdateMarkupTextField(undoItem.x, undoItem.y);
            }
            
            CellNumberCommit(undoItem.x, undoItem.y);
            
            // The chain continues while popped items have lastStep false and stops at the first
            // item with lastStep true, which then refreshes the board and the undo button.
            if (!undoItem.lastStep) // wasn't last step, undo until we reach last step
            {
                Undo();
            }
            else
            {
                UpdatePuzzleBoard();
                Globals.menuGameplay.UpdateUndoButton();
                return;
            }
        }
    }

    /// <summary>
    /// Rebuilds one cell's note text; a filled cell shows no notes. Non-Killer cells use a 3x3
    /// grid: notes 1, 5 and 9 give the lines '1    ', '  5  ' and '    9'. Killer starts with a
    /// blank line to leave room for the sum label, then puts digits 1–5 on one line and 6–9 on the
    /// next, so notes 1, 5 and 9 give '1   5' and '   9'.
    /// </summary>
    void UpdateMarkupTextField(int x, int y)
    {
        string text = string.Empty;
        // Update text markups
        if (currentPuzzle.current[x, y] == 0)
        {
            if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
            {
                text += "\n";
            }
            for (int i = 1; i < currentPuzzle.numberCount + 1; i++)
            {
                if (currentPuzzle.markup[x, y, i - 1] == 0)
                {
                    text += " ";
                }
                else
                {
                    if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Wordoku)
                    {
                        text += GetWordokuLetter(i);
                    }
                    else
                    {
                        text += i;
                    }
                }

                if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
                {
                    if (i == 5)
                    {
                        text += "\n";
                    }
                }
                else
                {
                    if (i % 3 == 0)
                    {
                        text += "\n";
                    }
                    else
                    {
                        text += " ";
                    }
                }
            }
        }

        textMarkupCells[x, y].text = text;
        textMarkupCells[x, y].Commit();
        // Clears the redraw flag, so UpdateMarkupTextFields skips this cell until it changes
        // again.
        currentPuzzle.wasMarkupChanged[x, y] = false;
    }
    /// <summary>
    /// Zeros the cell's notes; coordinates beyond the board are ignored. The text is blanked only
    /// when clearText is true and the meshes exist, which lets this run before Init has built them.
    /// </summary>
    void ClearMarkups(int x, int y, bool clearText = true)
    {
        if (x >= currentPuzzle.width || y >= currentPuzzle.height)
        {
            return;
        }

        for (int i = 0; i < currentPuzzle.numberCount; i++)
        {
            currentPuzzle.markup[x, y, i] = 0;
        }

        if (clearText && textMarkupCells != null)
        {
            textMarkupCells[x, y].text = string.Empty;
            textMarkupCells[x, y].Commit();
        }
    }

    /// <summary>
    /// Returns a one-based region index from the coordinates. 9x9 uses 3x3 blocks numbered left to
    /// right and top to bottom, so (4, 3) gives 5. 6x6 uses 3-wide, 2-tall blocks in two columns,
    /// so (4, 3) gives 4. Callers subtract one before GetRegionStartPos.
    /// </summary>
    public int GetRegion(int x, int y)
    {
        int theregion = 1;

        // Region 6x6 puzzle
        if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
        {
            if (y < 2)
            {
                if (x > 2)
                {
                    theregion = 2;
                }
                else
                {
                    theregion = 1;
                }
            }
            else if (y < 4)
            {
                if (x > 2)
                {
                    theregion = 4;
                }
                else
                {
                    theregion = 3;
                }
            }
            else
            {
                if (x > 2)
                {
                    theregion = 6;
                }
                else
                {
                    theregion = 5;
                }
            }
        }
        else // Region 9x9 puzzle
        {
            if (y < 3)
            {
                // Region 1, 2, 3
                if (x > 5)
                {
                    theregion = 3;
                }
                else if (x > 2)
                {
                    theregion = 2;
                }
                else
                { 
                    theregion = 1;
                }
            }
            else if (y < 6)
            {
                // Region 4, 5, 6
                if (x > 5)
                {
                    theregion = 6;
                }
                else if (x > 2)
                {
                    theregion = 5;
                }
                else
                {
                    theregion = 4;
                }
            }
            else // (y > 5)
            {
                // Region 7, 8, 9
                if (x > 5)
                {
                    theregion = 9;
                }
                else if (x > 2)
                {
                    theregion = 8;
                }
                else
                {
                    theregion = 7;
                }
            }
            
        }

        return theregion;
    }

    /// <summary>
    /// Recomputes notes for every empty cell: each candidate starts set and is cleared if the digit
    /// appears elsewhere in the cell's row, column or region. In Killer, digits that none of the
    /// cage's combinations contain are skipped, and their note keeps its previous value. Cells
    /// whose notes changed are flagged and redrawn at the end.
    /// </summary>
    void DoAutoMarkup()
    {
        int prevnote = 0;

        for (int i = 0; i < currentPuzzle.width; i++)
        {
            for (int j = 0; j < currentPuzzle.height; j++)
            {
                // Only markup cells that doesn't have numbers
                if (currentPuzzle.current[i, j] == 0)
                {

                    for (int k = 1; k < currentPuzzle.numberCount + 1; k++)
                    {
                        if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
                        {
                            int cageId = currentKiller.GetCageId(i, j);

                            if (!currentKiller.cages[cageId].CombinationsContains(k))
                            {
                                continue;
                            }
                        }
                        
                        {
                            prevnote = currentPuzzle.markup[i, j, k - 1];

                            currentPuzzle.markup[i, j, k - 1] = 1;

                            // Test column
                            for (int x = 0; x < currentPuzzle.width; x++)
                            {
                                // This loop walks row j across every x.
                                if (i != x && currentPuzzle.current[x, j] == k)
                                {
                                    currentPuzzle.markup[i, j, k - 1] = 0;
                                    break;
                                }
                            }

                            // Test row
                            if (currentPuzzle.markup[i, j, k - 1] == 1)
                            {
                                for (int x = 0; x < currentPuzzle.height; x++)
                                {
                                    if (j != x && currentPuzzle.current[i, x] == k)
                                    {
                                        currentPuzzle.markup[i, j, k - 1] = 0;
                                        break;
                                    }
                                }
                            }

                            // Test region
                            if (currentPuzzle.markup[i, j, k - 1] == 1)
                            {
                                // Integer division snaps to the block corner: i = 4 with
                                // regionWidth 3 gives 3.
                                int regionStartX = i / currentPuzzle.regionWidth;
                                int regionStartY = j / currentPuzzle.regionHeight;

                                regionStartX *= currentPuzzle.regionWidth;
                                regionStartY *= currentPuzzle.regionHeight;

                                for (int x = regionStartX; x < regionStartX + currentPuzzle.regionWidth; x++)
                                {
                                    for (int y = regionStartY; y < regionStartY + currentPuzzle.regionHeight; y++)
                                    {
                                        // Cells sharing row j or column i are skipped here because
                                        // the two scans above already covered them.
                                        if (x != i && y != j && currentPuzzle.current[x, y] == k)
                                        {
                                            currentPuzzle.markup[i, j, k - 1] = 0;
                                            break;
                                        }
                                    }
                                    if (currentPuzzle.markup[i, j, k - 1] == 0)
                                    {
                                        break;
                                    }
                                }
                            }


                            // Only real changes set the flag, which keeps redraws to changed
                            // cells.
                            if (prevnote != currentPuzzle.markup[i, j, k - 1])
                            {
                                currentPuzzle.wasMarkupChanged[i, j] = true;
                            }
                        }
                    } // k - loop
                }
            }
        }

        UpdateMarkupTextFields();
    }

    /// <summary>
    /// Killer win test: no digit may repeat in any column, row or region, and every cage's
    /// remaining sum must be 0. On success numCorrectCells becomes width * height. A full board
    /// that fails the test shows the sums message box.
    /// </summary>
    bool CheckKillerWon()
    {
        bool allSumsCool = true;

        if (currentKiller == null)
        {
            allSumsCool = false;
            return false;
        }

        // Rows
        int seenX = -1;
        int seenY = -1;
        bool noRepeats = true;
        // This block fixes the first index j and scans i, so it covers columns; the next block
        // covers rows.
        for (int j = 0; j < currentPuzzle.width; j++)
        {
            for (int m = 1; m < currentPuzzle.numberCount + 1; m++)
            {
                seenX = -1;
                seenY = -1;
                for (int i = 0; i < currentPuzzle.height; i++)
                {
                    if (currentPuzzle.current[j, i] == m)
                    {
                        if (seenX > -1 && seenY > -1)
                        {
                            noRepeats = false;
                        }
                        seenX = j;
                        seenY = i;
                    }
                }
            }
        }

        // Columns
        for (int j = 0; j < currentPuzzle.height; j++)
        {
            for (int m = 1; m < currentPuzzle.numberCount + 1; m++)
            {
                seenX = -1;
                seenY = -1;
                for (int i = 0; i < currentPuzzle.width; i++)
                {
                    if (currentPuzzle.current[i, j] == m)
                    {
                        if (seenX > -1 && seenY > -1)
                        {
                            noRepeats = false;
                        }
                        seenX = i;
                        seenY = j;
                    }
                }
            }
        }

        // Regions
        int x = 0, y = 0, n = 0;
        // Regions are visited by zero-based index, one for each digit in numberCount.
        for (int j = 0; j < currentPuzzle.numberCount; j++)
        {
            int cornerX = 0, cornerY = 0;
            GetRegionStartPos(j, out cornerX, out cornerY);

            for (n = 1; n < currentPuzzle.numberCount + 1; n++)
            {
                seenX = -1;
                seenY = -1;
                for (x = cornerX; x < cornerX + currentPuzzle.regionWidth; x++)
                {
                    for (y = cornerY; y < cornerY + currentPuzzle.regionHeight; y++)
                    {
                        if (currentPuzzle.current[x, y] == n)
                        {
                            if (seenX > -1 && seenY > -1)
                            {
                                noRepeats = false;
                            }
                            seenX = x;
                            seenY = y;
                        }
                    }
                }
            }
        }

        if (!noRepeats)
        {
            allSumsCool = false;
            return false;
        }

        // See if done, add remaining sum code
        for (int k = 0; k < currentKiller.cages.Count; k++)
        {
            // Any cage whose remaining sum is not 0, too high or too low, blocks the win.
            if (currentKiller.cages[k].GetRemainingSum() != 0)
            {
                allSumsCool = false;
            }
        }

        if (allSumsCool)
        {
            numCorrectCells = currentPuzzle.width * currentPuzzle.height;
        }
        else // Check if everything is full, but the code got here. In that case, there is an error in the code somewhere
        {
            bool isFull = true;
            for (int i = 0; i < currentPuzzle.width; i++)
            {
                for (int j = 0; j < currentPuzzle.height; j++)
                {
                    if (currentPuzzle.current[i, j] == 0)
                    {
                        isFull = false;
                        break;
                    }
                }
            }

            if (isFull)
            {
                Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("SUMS NOT CORRECT"), string.Empty, string.Empty, null, null);
            }
        }

        return allSumsCool;
    }

    /// <summary>
    /// Central refresh after a change. It recomputes auto notes when enabled, checks the win
    /// (Killer through CheckKillerWon, other types by comparing every cell to the solution) and
    /// repaints backgrounds and digit colors; on a win with registerWon true it calls PuzzleWon and
    /// stops. Otherwise it marks duplicates, updates button markings when updateButtons is true,
    /// then Killer sums and cage tint, then the selection tint. Later steps paint over earlier
    /// ones, so the order decides which color shows.
    /// </summary>
    public void UpdatePuzzleBoard(bool updateButtons = true, bool registerWon = true)
    {
        // do auto markup if option has been set
        if (GameOptions.enableAutoMarkup || (puzzleSetup.isDailyChallenge && puzzleSetup.dailyOptions == 1))
        {
            // Daily challenges with dailyOptions 1 always use auto notes.
            DoAutoMarkup();
        }

        bool gameHasWon = true;
        numCorrectCells = 0;

        if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
        {
            gameHasWon = CheckKillerWon();
        }

        // Update all cell colors
        for (int i = 0; i < currentPuzzle.height; i++)
        {
            for (int j = 0; j < currentPuzzle.width; j++)
            {
                // Check win condition
                if (puzzleSetup.sudokuType != PuzzleSetup.SudokuType.Killer)
                {
                    // A cell counts as correct only when filled and equal to the solution;
                    // numCorrectCells is rebuilt on each call.
                    if (currentPuzzle.current[j, i] == 0 || currentPuzzle.current[j, i] != currentPuzzle.correct[j, i])
                    {
                        gameHasWon = false;
                    }
                    else
                    {
                        numCorrectCells++;
                    }
                }

                // Set cell color
                if (currentSelectedNumber < 1 || currentPuzzle.current[j, i] != currentSelectedNumber)
                {
                    // Normal background, unless the cell holds the armed digit, which gets
                    // ColorCellExistingNumber.
                    ColorCellNormal(j, i);
                }
                else
                {
                    ColorCellExisting(j, i);
                }

                // Set number color
                if (currentPuzzle.original[j, i] == 0 && currentPuzzle.current[j, i] > 0)
                {
                    // The check avoids rewriting a mesh color that is already right.
                    if (!CellNumberCheckColor(j, i, ColorManualNumber)) CellNumberColor(j, i, ColorManualNumber);
                }
                else
                {
                    if (!CellNumberCheckColor(j, i, ColorOriginalNumber)) CellNumberColor(j, i, ColorOriginalNumber);
                }

                // Wrong-digit coloring is painted after the base color so it overrides it, and it
                // is skipped in daily challenges.
                if (Globals.savegame.highlightInvalidNumbers && !puzzleSetup.isDailyChallenge)
                {
                    if (currentPuzzle.current[j, i] != 0 && currentPuzzle.current[j, i] != currentPuzzle.correct[j, i])
                    {
                        CellNumberColor(j, i, ColorWrongNumbers);
                    }
                }
            }
        }

        // registerWon false lets callers refresh a solved board without awarding it.
        if (gameHasWon && registerWon)
        {
            PuzzleWon();
            return;
        }

        // highlight invalid numbers
        if (Globals.savegame.highlightDoubleNumbers)
        {
            int seenX = -1;
            int seenY = -1;

            // Iterate within the number
            for (int i = 0; i < currentPuzzle.width; i++)
            {
                for (int n = 1; n < currentPuzzle.numberCount + 1; n++)
                {
                    seenX = -1;
                    seenY = -1;
                    // Iterate the vertical column for recurring numbers
                    for (int j = 0; j < currentPuzzle.height; j++)
                    {
                        if (currentPuzzle.current[i, j] == n)
                        {
                            if (seenX > -1 && seenY > -1)
                            {
                                // The earlier cell of the pair is colored too, so both duplicates
                                // show.
                                if (!CellNumberCheckColor(seenX, seenY, ColorIllogicalNumbers))
                                {
                                    CellNumberColor(seenX, seenY, ColorIllogicalNumbers);
                                }
                                CellNumberColor(i, j, ColorIllogicalNumbers);
                            }
                            seenX = i;
                            seenY = j;
                        }
                    }
                }
            }

            // Iterate the horizontal row
            for (int j = 0; j < currentPuzzle.height; j++)
            {
                for (int n = 1; n < currentPuzzle.numberCount + 1; n++)
                {
                    seenX = -1;
                    seenY = -1;
                    for (int i = 0; i < currentPuzzle.width; i++)
                    {
                        if (currentPuzzle.current[i, j] == n)
                        {
                            if (seenX > -1 && seenY > -1)
                            {
                                if (!CellNumberCheckColor(seenX, seenY, ColorIllogicalNumbers))
                                {
                                    CellNumberColor(seenX, seenY, ColorIllogicalNumbers);
                                }
                                CellNumberColor(i, j, ColorIllogicalNumbers);
                            }
                            seenX = i;
                            seenY = j;
                        }
                    }
                }
            }

            // Iterate in regions
            int x = 0, y = 0;
            for (int j = 0; j < currentPuzzle.numberCount; j++)
            {
                int cornerX = 0, cornerY = 0;
                GetRegionStartPos(j, out cornerX, out cornerY);

                for (int n = 1; n < currentPuzzle.numberCount + 1; n++)
                {
                    seenX = -1;
                    seenY = -1;
                    for (x = cornerX; x < cornerX + currentPuzzle.regionWidth; x++)
                    {
                        for (y = cornerY; y < cornerY + currentPuzzle.regionHeight; y++)
                        {
                            if (currentPuzzle.current[x, y] == n)
                            {
                                if (seenX > -1 && seenY > -1)
                                {
                                    if (!CellNumberCheckColor(seenX, seenY, ColorIllogicalNumbers))
                                    {
                                        CellNumberColor(seenX, seenY, ColorIllogicalNumbers);
                                    }
                                    CellNumberColor(x, y, ColorIllogicalNumbers);
                                }
                                seenX = x;
                                seenY = y;
                            }
                        }
                    }
                }
            }
        }

        // Update number markings
        if (updateButtons)
        {
            for (int i = 0; i < numberButtons.Length; i++)
            {
                numberButtons[i].UpdateMarkings();
            }
        }
            

        // Update killer sums
        if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
        {
            // Sum labels come first, then the open cage's tint over the backgrounds painted above.
            UpdateKillerSums();

            // Update cage color
            if (prevCombinationsCageId > -1)
            {
                for (int i = 0; i < currentKiller.cages[prevCombinationsCageId].cells.Count; i++)
                {
                    ColorCellCage(currentKiller.cages[prevCombinationsCageId].cells[i].x, currentKiller.cages[prevCombinationsCageId].cells[i].y);
                }
            }
        }

        // Update cell selection colors
        if (Globals.savegame.inputMethod)
        {
            // The selection tint goes last so it covers the row, column and region of the selected
            // cell; in Killer ColorCellSelected returns at once, so nothing is painted there.
            if (currentSelectedCell.x >= 0)
            {
                if (currentSelectedCell.y >= 0)
                {
                    for (int i = 0; i < puzzleSetup.width; i++)
                    {
                        int thex = i;
                        int they = (int)currentSelectedCell.y;

                        if (puzzleSetup.sudokuType != PuzzleSetup.SudokuType.Killer ||
                            prevCombinationsCageId < 0 || 
                            currentCombinationWindow == null || 
                            !currentCombinationWindow.isShown || 
                            !currentKiller.cages[prevCombinationsCageId].cells.Exists(cell => cell.x == thex && cell.y == they))
                        {
                            ColorCellSelected(i, (int)currentSelectedCell.y);
                        }
                    }

                    // This loop covers the selected column, bounded by width.
                    for (int i = 0; i < puzzleSetup.width; i++)
                    {
                        int thex = (int)currentSelectedCell.x;
                        int they = i;

                        if (puzzleSetup.sudokuType != PuzzleSetup.SudokuType.Killer ||
                            prevCombinationsCageId < 0 ||
                            currentCombinationWindow == null ||
                            !currentCombinationWindow.isShown ||
                            !currentKiller.cages[prevCombinationsCageId].cells.Exists(cell => cell.x == thex && cell.y == they))
                        {
                            ColorCellSelected((int)currentSelectedCell.x, i);
                        }
                    }

                    // Color region
                    int regionStartX = 0, regionStartY = 0;
                    GetRegionStartPos(GetRegion((int)currentSelectedCell.x, (int)currentSelectedCell.y) - 1, out regionStartX, out regionStartY);
                    for (int x = regionStartX; x < regionStartX + puzzleSetup.regionWidth; x++)
                    {
                        for (int y = regionStartY; y < regionStartY + puzzleSetup.regionHeight; y++)
                        {
                            int thex = x;
                            int they = y;

                            if (puzzleSetup.sudokuType != PuzzleSetup.SudokuType.Killer ||
                                prevCombinationsCageId < 0 ||
                                currentCombinationWindow == null ||
                                !currentCombinationWindow.isShown ||
                                !currentKiller.cages[prevCombinationsCageId].cells.Exists(cell => cell.x == thex && cell.y == they))
                            {
                                ColorCellSelected(x, y);
                            }
                        }
                    }
                }
            }
        }
        
    }

    /// <summary>
    /// Paints the cage tint on the board helper that matches the puzzle size; the helpers below
    /// differ only in color.
    /// </summary>
    void ColorCellCage(int x, int y)
    {
        if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
        {
            helperBoardStretch6.ColorCell(x, y, ColorSelectedCage);
        }
        else
        {
            helperBoardStretch9.ColorCell(x, y, ColorSelectedCage);
        }
    }

    void ColorCellExisting(int x, int y)
    {
        if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
        {
            helperBoardStretch6.ColorCell(x, y, ColorCellExistingNumber);
        }
        else
        {
            helperBoardStretch9.ColorCell(x, y, ColorCellExistingNumber);
        }
    }

    /// <summary>
    /// Returns without painting in Killer, so Killer games never show the selection tint.
    /// </summary>
    void ColorCellSelected(int x, int y)
    {
        if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
        {
            return;
        }

        if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
        {
            helperBoardStretch6.ColorCell(x, y, ColorCellSelectedColor);
        }
        else
        {
            helperBoardStretch9.ColorCell(x, y, ColorCellSelectedColor);
        }
    }

    /// <summary>
    /// Calling ColorCell without a color restores the helper's default background for the cell.
    /// </summary>
    void ColorCellNormal(int x, int y)
    {
        if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
        {
            helperBoardStretch6.ColorCell(x, y);
        }
        else
        {
            helperBoardStretch9.ColorCell(x, y);
        }
    }

    /// <summary>
    /// Green marks cells that a pending reveal can fill.
    /// </summary>
    void ColorCellReveal(int x, int y)
    {
        if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
        {
            helperBoardStretch6.ColorCell(x, y, Color.green);
        }
        else
        {
            helperBoardStretch9.ColorCell(x, y, Color.green);
        }
    }

    /// <summary>
    /// Updates each cage's label from every cell of the cage, so a label is rewritten once per
    /// cell. With showRemainingSum on, the label shows the sum minus the entered digits, in
    /// ColorKillerSumNegative when negative; otherwise it shows the full sum. Cages with sum 0 keep
    /// their label unchanged.
    /// </summary>
    void UpdateKillerSums()
    {
        for (int i = 0; i < currentPuzzle.height; i++)
        {
            for (int j = 0; j < currentPuzzle.width; j++)
            {
                if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
                {
                    int cageId = currentKiller.GetCageId(j, i);
                    if (currentKiller.cages[cageId].sum > 0)
                    {
                        if (Globals.savegame.showRemainingSum)
                        {
                            int newSum = currentKiller.cages[cageId].GetRemainingSum();
                            if (newSum < 0)
                            {
                                currentKiller.cages[cageId].sumObject.textSum.color = ColorKillerSumNegative;
                            }
                            else
                            {
                                currentKiller.cages[cageId].sumObject.textSum.color = ColorKillerSum;
                            }
                            currentKiller.cages[cageId].sumObject.textSum.text = "" + newSum;
                        }
                        else
                        {
                            currentKiller.cages[cageId].sumObject.textSum.color = ColorKillerSum;
                            currentKiller.cages[cageId].sumObject.textSum.text = "" + currentKiller.cages[cageId].sum;
                        }

                        currentKiller.cages[cageId].sumObject.textSum.Commit();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Advances the played-level counter for this mode and wraps to 0 past the last level, which is
    /// the free limit, or the premium limit on the premium version.
    /// </summary>
    public void IncreaseCurrentPlayedLevel()
    {
        int lastLevel = Globals.norvitiaPlatform.highestFreeLevel;
        if (Globals.norvitiaPlatform.IsPremiumVersion()) lastLevel = Globals.norvitiaPlatform.highestPremiumLevel;

        CurrentPlayedLevel++;
        if (CurrentPlayedLevel > lastLevel)
        {
            CurrentPlayedLevel = 0;
        }
    }

    /// <summary>
    /// On wrap-around the setup also returns to pack 1, level 0, set 0.
    /// </summary>
    public void SetNextLevel()
    {
        IncreaseCurrentPlayedLevel();

        if (CurrentPlayedLevel == 0)
        {
            puzzleSetup.packNo = 1;
            puzzleSetup.levelNo = 0;
            puzzleSetup.levelSet = 0;
        }
    }
    
    /// <summary>
    /// Registers a win. It colors every digit as a given, awards stars and score, stores the best
    /// time, clears the saved game, saves, logs analytics and moves to the next level. Daily
    /// challenges instead report completion, get two stars on a first completion and schedule an
    /// Android reminder. Ends by reporting the score to the social service.
    /// </summary>
    private void PuzzleWon()
    {
        puzzleIsWon = true;

        // Change color of all cells
        for (int y = 0; y < currentPuzzle.height; y++)
        {
            for (int x = 0; x < currentPuzzle.width; x++)
            {
                CellNumberColor(x, y, ColorOriginalNumber);
            }
        }

        int added = 0;
        bool hasEarnedSecondStarBefore = false;
        bool firstStarWillAdd = false, secondStarWillAdd = false;
        if (!puzzleSetup.isDailyChallenge)
        {
            // Register star on current difficulty

            // ADD FIRST STAR
            BitStore bitStore = GetCurrentBitStore((int)saves.won);
            // Outside daily challenges the first star is added on every win.
            added++;
            firstStarWillAdd = true;
            // Bit index (packNo − 1) * 100 + levelNo; pack 2, level 7 sets bit 107.
            bitStore.SetBit((Globals.gameBehavior.puzzleSetup.packNo - 1) * 100 + Globals.gameBehavior.puzzleSetup.levelNo, true);

            // ADD SECOND STAR
            bitStore = GetCurrentBitStore((int)saves.completed);
            // The second star needs no assists and no reveals during this game.
            if (!secondStarDisabled)
            {
                secondStarWillAdd = true;
                added++;
            }
            if (!secondStarDisabled)
            {
                bitStore.SetBit((Globals.gameBehavior.puzzleSetup.packNo - 1) * 100 + Globals.gameBehavior.puzzleSetup.levelNo, true);
            }
        }

        Globals.menuGameplay.OnPuzzleWon(firstStarWillAdd, secondStarWillAdd, hasEarnedSecondStarBefore);

        Globals.savegame.score += added;
        Globals.savegame.numPuzzlesCompleted++;
        Globals.goalBehavior.RegisterNewStars(added);

        // Save time
        if (!puzzleSetup.isDailyChallenge)
        {
            // Keeps the best time only: it is saved when none exists (a value below 1) or when the
            // new clock is lower.
            int oldTime = LoadCurrentTime(NorvitiaSave.SaveType.Local);
            if (oldTime < 1 || oldTime > timerGame.GetClockSeconds())
            {
                SaveCurrentTime();
            }
        }

        
        // The saved in-progress game is cleared before the forced save, so a won puzzle is not
        // resumed.
        ClearGameplaySave();
        Globals.saveManager.Save(true);

        Globals.adminBehavior.AnalyticsLogEventWithParameters("Finished Puzzle",
            new Dictionary<string, object>()
            {
                { "Mode", puzzleSetup.sudokuType.ToString() },
                { "Difficulty", puzzleSetup.difficulty.ToString() },
                { "Puzzle", puzzleSetup.GetPuzzleLevelNo() },
                { "Time", Mathf.RoundToInt(Globals.gameBehavior.timerGame.GetClockSeconds() / 60f) },
                { "Stars", (firstStarWillAdd ? 1 : 0) + (secondStarWillAdd ? 1 : 0) }
            });

        // Advances CurrentPlayedLevel before the daily handling and the score report run.
        SetNextLevel();

        if (puzzleSetup.isDailyChallenge)
        {
            // A nonzero result marks a new completion of today's puzzle.
            int completion = Globals.dailyManager.ReportCompletion();
            if (completion == 0)
            {
                completedNewDailyPuzzle = false;
            }
            else // Got a brand new win on the daily puzzle. Give extra stars for this
            {
                completedNewDailyPuzzle = true;
                firstStarWillAdd = true;
                secondStarWillAdd = true;

                Globals.savegame.score += 2;
                Globals.goalBehavior.RegisterNewStars(2);
            }

            // Reminder time: 48 hours after now, or 48 hours after 11:00 today when the hour is
            // before 10 or after 22. Example at 23:30: 11:00 today plus 48 hours is 35.5 hours
            // away.
            DateTime timeSchedule = DateTime.Now;
            if (timeSchedule.Hour < 10 || timeSchedule.Hour > 22)
            {
                timeSchedule = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 11, 0, 0, DateTime.Now.Kind);
            }
            TimeSpan timeDifference = timeSchedule.AddHours(48).Subtract(DateTime.Now);

            // Any earlier reminder is cancelled first, and the new id is stored for next time.
            if (Globals.savegame.androidDailyNotificationId != -1)
            {
                Prime31.EtceteraAndroid.cancelNotification(Globals.savegame.androidDailyNotificationId);
            }
            string message = Globals.textManager.GetText("notification daily");
            var config = new Prime31.AndroidNotificationConfiguration((long)timeDifference.TotalSeconds, "Sudoku Epic", message, message);
            config.extraData = "notification daily";
            config.sound = false;
            config.vibrate = false;
            config.smallIcon = "notification_small_icon";
            config.largeIcon = "notification_large_icon";
            config.requestCode = -1;
            Globals.savegame.androidDailyNotificationId = Prime31.EtceteraAndroid.scheduleNotification(config);
        }

        // let the server know if we got enough stars
        if (firstStarWillAdd || secondStarWillAdd)
        {
            // Daily first completions are reported here too, because the daily branch set both
            // star flags.
            Globals.goalBehavior.ReportPuzzleWon(puzzleSetup.sudokuType, puzzleSetup.difficulty, (int)(timerGame.GetClockSeconds() / 60f), firstStarWillAdd, secondStarWillAdd, puzzleSetup.isDailyChallenge);
        }

        KxGameSocial.Instance.ReportScore();
    }


    // === WORDOKU ===
    public string GetWordokuWord()
    {
        // Reads the solution's main diagonal as letters, where LoadWordokuLevel placed the word;
        // it indexes up to [8, 8], so it needs a 9x9 board.
        string result = string.Empty;

        result += GetWordokuLetter(currentPuzzle.correct[0, 0]);
        result += GetWordokuLetter(currentPuzzle.correct[1, 1]);
        result += GetWordokuLetter(currentPuzzle.correct[2, 2]);
        result += GetWordokuLetter(currentPuzzle.correct[3, 3]);
        result += GetWordokuLetter(currentPuzzle.correct[4, 4]);
        result += GetWordokuLetter(currentPuzzle.correct[5, 5]);
        result += GetWordokuLetter(currentPuzzle.correct[6, 6]);
        result += GetWordokuLetter(currentPuzzle.correct[7, 7]);
        result += GetWordokuLetter(currentPuzzle.correct[8, 8]);

        return result;
    }

    /// <summary>
    /// Digit n maps to letters[n − 1], shown in upper case.
    /// </summary>
    public string GetWordokuLetter(int number)
    {
        return currentWordoku.letters[number - 1].ToString().ToUpper();
    }
    // === WORDOKU ===
    
    // === Number text mesh functions
    bool CellNumberCheckColor(int x, int y, Color theColor)
    {
        // Missing meshes or out-of-range coordinates report a match, so callers skip writing a
        // color.
        if (__textNumbers == null) return true;
        else if (x > __textNumbers.GetUpperBound(0)) return true;
        else if (y > __textNumbers.GetUpperBound(1)) return true;
        return (__textNumbers[x, y].color == theColor);
    }
    void CellNumberColor(int x, int y, Color theColor)
    {
        __textNumbers[x, y].color = theColor;
    }
    /// <summary>
    /// Sets text only; unlike the int overload it leaves notes in place.
    /// </summary>
    void CellNumberSetNumber(int x, int y, string value = "")
    {
        if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Wordoku)
        {
            __textNumbers[x, y].text = value;
        }
        else
        {
            __textNumbers[x, y].text = value;
        }
    }
    /// <summary>
    /// Writes digit number, or its Wordoku letter, so number must be 1 or more in Wordoku. The
    /// cell's notes are cleared, except that while a save is loading a 0 keeps them.
    /// </summary>
    void CellNumberSetNumber(int x, int y, int number)
    {
        if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Wordoku)
        {
            __textNumbers[x, y].text = currentWordoku.letters[number - 1].ToString().ToUpper();
        }
        else
        {
            __textNumbers[x, y].text = number.ToString();
        }

        if (Globals.menuGameplay.isLoadingSaveGame)
        {
            // This is to avoid bugs that let the cells have both number text meshes and markups at the same time
            if (number > 0)
            {
                ClearMarkups(x, y);
            }
        }
        else
        {
            ClearMarkups(x, y);
        }
    }
    /// <summary>
    /// Returns the displayed text; CellNumberGetNumberInt reads the model instead.
    /// </summary>
    public string CellNumberGetNumber(int x, int y)
    {
        return __textNumbers[x, y].text;
    }

    public int CellNumberGetNumberInt(int x, int y)
    {
        return currentPuzzle.current[x, y];
    }

    /// <summary>
    /// Text changes reach the mesh only after Commit.
    /// </summary>
    void CellNumberCommit(int x, int y)
    {
        __textNumbers[x, y].Commit();
    }

    // === Number text mesh functions

    public void GetRegionStartPos(int region, out int startx, out int starty)
    {
        // Maps a zero-based region to its top-left cell. 9x9 regions start at multiples of 3 on
        // both axes (4 → (3, 3)); 6x6 regions start at x 0 or 3 and y 0, 2 or 4 (3 → (3, 2)).
        // Unknown indices leave (0, 0).
        startx = starty = 0;

        if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
        {
            switch (region)
            {
                case 0:
                    startx = 0;
                    starty = 0;
                    break;
                case 1:
                    startx = 3;
                    starty = 0;
                    break;
                case 2:
                    startx = 0;
                    starty = 2;
                    break;
                case 3:
                    startx = 3;
                    starty = 2;
                    break;
                case 4:
                    startx = 0;
                    starty = 4;
                    break;
                case 5:
                    startx = 3;
                    starty = 4;
                    break;
            }
        }
        else
        {
            switch (region)
            {
                case 0:
                    startx = 0;
                    starty = 0;
                    break;
                case 1:
                    startx = 3;
                    starty = 0;
                    break;
                case 2:
                    startx = 6;
                    starty = 0;
                    break;
                case 3:
                    startx = 0;
                    starty = 3;
                    break;
                case 4:
                    startx = 3;
                    starty = 3;
                    break;
                case 5:
                    startx = 6;
                    starty = 3;
                    break;
                case 6:
                    startx = 0;
                    starty = 6;
                    break;
                case 7:
                    startx = 3;
                    starty = 6;
                    break;
                case 8:
                    startx = 6;
                    starty = 6;
                    break;
            }
        }
    }
    

    // Updates all markup text fields if their changes flag is toggled on
    void UpdateMarkupTextFields(bool forceUpdate = false)
    {
        // Redraws note meshes flagged in wasMarkupChanged, or all of them with forceUpdate. A
        // forced 6x6 update first blanks all 81 meshes, since a 6x6 board only redraws its 36.
        if (forceUpdate && puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
        {
            for (int y = 0; y < MaxNumRows; y++)
            {
                for (int x = 0; x < MaxNumColumns; x++)
                {
                    textMarkupCells[x, y].text = string.Empty;
                    textMarkupCells[x, y].Commit();
                }
            }
        }

        for (int y = 0; y < currentPuzzle.height; y++)
        {
            for (int x = 0; x < currentPuzzle.width; x++)
            {
                if (currentPuzzle.wasMarkupChanged[x, y] || forceUpdate)
                {
                    UpdateMarkupTextField(x, y);
                }
            }
        }
    }

    /// <summary>
    /// Clears every note in the model and on the meshes; digits are untouched.
    /// </summary>
    public void ClearAllMarkups()
    {
        for (int x = 0; x < currentPuzzle.width; x++)
        {
            for (int y = 0; y < currentPuzzle.height; y++)
            {
                ClearMarkups(x, y);
            }
        }
    }

    /// <summary>
    /// Restarts the clock and pauses it at once, so time only runs after UnpauseTimer.
    /// </summary>
    public void InitTimer()
    {
        timerGame.Start();
        timerGame.Pause();
    }
    public void UnpauseTimer()
    {
        timerGame.UnPause();
    }

    public void PauseTimer()
    {
        timerGame.Pause();
    }

    /// <summary>
    /// Advances the clock each frame and refreshes the on-screen time every fifth frame, then runs
    /// the mouse tap fallback.
    /// </summary>
    void Update()
    {
        if (timerGame != null)
        {
            timerGame.Update();
            if (Time.frameCount % 5 == 0)
            {
                Globals.menuGameplay.textTime.text = GetTimerClockString();
                Globals.menuGameplay.textTime.Commit();
            }
        }

        UpdateExtraTap();
    }

    /// <summary>
    /// LastTapTime and DidTap track a held mouse button, and hasProcessedTap blocks duplicate taps
    /// for one press.
    /// </summary>
    float LastTapTime;
    Boolean DidTap;
    bool hasProcessedTap = false;

    /// <summary>
    /// Mouse fallback for taps. While the button is held, the time is recorded; on the first frame
    /// after release, if less than half a second has passed since the last held frame, OnTap runs
    /// at the mouse position. Because the time updates on every held frame, a long hold still
    /// counts as a tap on release.
    /// </summary>
    void UpdateExtraTap()
    {
        
        if (Input.GetMouseButton(0))
        {
            LastTapTime = Time.time;
            DidTap = true;
            hasProcessedTap = false;
        }
        else if (DidTap)
        {
            if (DidTap && Time.time - LastTapTime < 0.5f)
            {
                OnTap(Input.mousePosition);
                hasProcessedTap = true;
            }
            DidTap = false;
        }
    }

    

    public string GetTimerClockString()
    {
        return timerGame.GetClockString(false, false, false, true,false);
    }

    /// <summary>
    /// Serializes the game into one comma-separated string in the savegame slot for daily or for
    /// the current type. Field order: type, difficulty, levelNo, packNo, width, height,
    /// regionWidth, regionHeight; then, per cell with y inner, original, current, correct and
    /// numberCount note values; then clock seconds, second-star flag, auto notes flag, Wordoku
    /// letter and number pairs, and daily options. The string is "0" when no valid puzzle exists,
    /// and every field ends with a comma.
    /// </summary>
    public void SaveGameplay()
    {
        string save = "0";
        if (currentPuzzle != null && currentPuzzle.width > 1 &&
            currentPuzzle.current != null && currentPuzzle.original != null && currentPuzzle.correct != null &&
            currentPuzzle.current.Length > 1 && currentPuzzle.original.Length > 1 && currentPuzzle.correct.Length > 1)
        {
            save = string.Empty;

            save += (int)puzzleSetup.sudokuType + ",";
            save += (int)puzzleSetup.difficulty + ",";
            save += puzzleSetup.levelNo + ",";
            save += puzzleSetup.packNo + ",";

            save += currentPuzzle.width + ",";
            save += currentPuzzle.height + ",";
            save += currentPuzzle.regionWidth + ",";
            save += currentPuzzle.regionHeight + ",";
            // With numberCount 9, each cell writes 12 fields, so a 9x9 board adds 972 fields after
            // the 8 header fields; LoadGameplay reads them back in this exact order.
            for (int x = 0; x < currentPuzzle.width; x++)
            {
                for (int y = 0; y < currentPuzzle.height; y++)
                {
                    save += currentPuzzle.original[x, y] + ",";
                    save += currentPuzzle.current[x, y] + ",";
                    save += currentPuzzle.correct[x, y] + ",";
                    for (int n = 0; n < currentPuzzle.numberCount; n++)
                    {
                        save += currentPuzzle.markup[x, y, n] + ",";
                    }
                }
            }

            save += timerGame.GetClockSeconds() + ",";
            save += (Globals.gameBehavior.secondStarDisabled ? "1" : "0") + ",";
            save += (GameOptions.enableAutoMarkup ? "1" : "0") + ",";

            if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Wordoku && currentWordoku != null && currentWordoku.letters != null)
            {
                for (int j = 0; j < currentWordoku.letters.Length; j++)
                {
                    save += currentWordoku.letters[j] + "," + currentWordoku.numbers[j] + ",";
                }
            }

            if (Globals.gameBehavior.puzzleSetup.isDailyChallenge)
            {
                save += Globals.gameBehavior.puzzleSetup.dailyOptions.ToString() + ",";
            }
        }

        // Store data
        if (Globals.gameBehavior.puzzleSetup.isDailyChallenge)
        {
            Globals.savegame.currentDailyGame = save;
        }
        else if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku9x9)
        {
            Globals.savegame.currentClassicGame = save;
        }
        else if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
        {
            Globals.savegame.current6x6Game = save;
        }
        else if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Wordoku)
        {
            Globals.savegame.currentWordokuGame = save;
        }
        else if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
        {
            Globals.savegame.currentKillerGame = save;
        }
        else
        {
            Globals.Log("Legg til saving av denne moden");
        }

        // Forced save right after the slot is written.
        Globals.saveManager.Save(true);
    }

    /// <summary>
    /// Reads type, difficulty, level and pack from a save string without touching game state.
    /// Returns null for strings rejected by IsValidString, for strings with 10 or fewer fields, or
    /// on any exception.
    /// </summary>
    public PuzzleSetup ExtractMetaDataFromSavegame(string savegame)
    {
        PuzzleSetup result = null;
        try
        {
            if (Norvitia.kTools.IsValidString(savegame, 10))
            {
                var data = savegame.Split(new char[] { ',' });

                if (data != null && data.Length > 10)
                {
                    result = new PuzzleSetup();
                    result.sudokuType = (PuzzleSetup.SudokuType)Norvitia.kTools.TryParseInt(data[0]);
                    result.difficulty = (PuzzleSetup.Difficulty)Norvitia.kTools.TryParseInt(data[1]);
                    result.levelNo = Norvitia.kTools.TryParseInt(data[2]);
                    result.packNo = Norvitia.kTools.TryParseInt(data[3]);

                    return result;
                }
            }
        }
        catch
        {
            return null;
        }

        return null;
    }

    /// <summary>
    /// Restores the saved game for the current slot into puzzleSetup, currentPuzzle, the timer and
    /// the options, then sets isLoadingSaveGame so the next Init skips loading a level. Returns
    /// false only when it finds a daily Killer save, which it erases; parse errors are logged and
    /// still return true.
    /// </summary>
    public bool LoadGameplay()
    {
        string load = string.Empty;

        if (Globals.gameBehavior.puzzleSetup.isDailyChallenge)
        {
            load = Globals.savegame.currentDailyGame;
        }
        else if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku9x9)
        {
            load = Globals.savegame.currentClassicGame;
        }
        else if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
        {
            load = Globals.savegame.current6x6Game;
        }
        else if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Wordoku)
        {
            load = Globals.savegame.currentWordokuGame;
        }
        else if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
        {
            load = Globals.savegame.currentKillerGame;
        }

        try
        {
            if (Norvitia.kTools.IsValidString(load, 10))
            {
                if (currentPuzzle == null)
                {
                    currentPuzzle = new CurrentPuzzle();
                }
                var data = load.Split(new char[] { ',' });

                if (data != null && data.Length > 10)
                {
                    // Only the daily flag survives the new PuzzleSetup; everything else comes from
                    // the save.
                    bool wasDailyChallenge = puzzleSetup.isDailyChallenge;

                    puzzleSetup = new PuzzleSetup();
                    puzzleSetup.isDailyChallenge = wasDailyChallenge;
                    puzzleSetup.sudokuType = (PuzzleSetup.SudokuType)Norvitia.kTools.TryParseInt(data[0]);
                    puzzleSetup.difficulty = (PuzzleSetup.Difficulty)Norvitia.kTools.TryParseInt(data[1]);
                    puzzleSetup.levelNo = Norvitia.kTools.TryParseInt(data[2]);
                    puzzleSetup.packNo = Norvitia.kTools.TryParseInt(data[3]);

                    currentPuzzle.width = Norvitia.kTools.TryParseInt(data[4]);
                    currentPuzzle.height = Norvitia.kTools.TryParseInt(data[5]);
                    currentPuzzle.regionWidth = Norvitia.kTools.TryParseInt(data[6]);
                    currentPuzzle.regionHeight = Norvitia.kTools.TryParseInt(data[7]);

                    // Reset level set
                    if (puzzleSetup.packNo > 9) puzzleSetup.levelSet = 1;
                    else puzzleSetup.levelSet = 0;
                }

                // If it was daily challenge killer sudoku, halt it since it isn't supported
                if (puzzleSetup.isDailyChallenge && puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
                {
                    Globals.savegame.currentDailyGame = "0";
                    return false;
                }

                // Killer cages are not saved, so the level file is loaded again to rebuild them.
                // LoadKillerLevel replaces currentPuzzle, so the sizes used below come from
                // puzzleSetup rather than the save.
                if (puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
                {
                    string dailytext = string.Empty;
                    PuzzleSetup.SudokuType theType = PuzzleSetup.SudokuType.Sudoku9x9;
                    PuzzleSetup.Difficulty theDiff = PuzzleSetup.Difficulty.Easiest;
                    int levelno = 0;

                    if (puzzleSetup.isDailyChallenge)
                    {
                        GetDailyPuzzleDetails(Globals.savegame.dayOfCurrentDailyGame, out Globals.gameBehavior.puzzleSetup.dailyFilename, out theType, out theDiff, out dailytext, out levelno);
                    }

                    if (!StartLoadLevel())
                    {
                        return true; // the puzzle setup is correct
                    }
                }

                // Cell data starts after the eight header fields.
                int dataId = 8;
                if (currentPuzzle.width > 0 && currentPuzzle.height > 0)
                {
                    currentPuzzle.original = new int[currentPuzzle.width, currentPuzzle.height];
                    currentPuzzle.correct = new int[currentPuzzle.width, currentPuzzle.height];
                    currentPuzzle.current = new int[currentPuzzle.width, currentPuzzle.height];

                    currentPuzzle.markup = new int[currentPuzzle.width, currentPuzzle.height, currentPuzzle.numberCount];
                    currentPuzzle.wasMarkupChanged = new bool[currentPuzzle.width, currentPuzzle.height];

                    for (int x = 0; x < currentPuzzle.width; x++)
                    {
                        for (int y = 0; y < currentPuzzle.height; y++)
                        {
                            currentPuzzle.original[x, y] = Norvitia.kTools.TryParseInt(data[dataId++]);
                            currentPuzzle.current[x, y] = Norvitia.kTools.TryParseInt(data[dataId++]);
                            currentPuzzle.correct[x, y] = Norvitia.kTools.TryParseInt(data[dataId++]);
                            for (int n = 0; n < currentPuzzle.numberCount; n++)
                            {
                                currentPuzzle.markup[x, y, n] = Norvitia.kTools.TryParseInt(data[dataId++]);
                                currentPuzzle.wasMarkupChanged[x, y] = true;
                            }
                        }
                    }

                    // Load timer
                    int timersec = Norvitia.kTools.TryParseInt(data[dataId++]);
                    // The saved time is accepted only between 1 and 99999 seconds; otherwise the
                    // clock starts at zero. Either way it stays paused.
                    if (timersec > 0 && timersec < 100000)
                    {
                        timerGame.StartFrom(timersec);
                        timerGame.Pause();
                    }
                    else
                    {
                        InitTimer();
                    }

                    Globals.gameBehavior.secondStarDisabled = (Norvitia.kTools.TryParseInt(data[dataId++]) == 1);
                    GameOptions.enableAutoMarkup = (Norvitia.kTools.TryParseInt(data[dataId++]) == 1);

                    if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Wordoku)
                    {
                        currentWordoku = new WordokuGameData();
                        int lettersLength = Globals.gameBehavior.puzzleSetup.width;
                        currentWordoku.letters = new char[lettersLength];
                        currentWordoku.numbers = new int[lettersLength];
                        for (int j = 0; j < currentWordoku.letters.Length; j++)
                        {
                            // Each letter field holds one character, and its first character is
                            // taken.
                            currentWordoku.letters[j] = data[dataId++][0];
                            currentWordoku.numbers[j] = Norvitia.kTools.TryParseInt(data[dataId++]);
                        }
                    }

                    if (Globals.gameBehavior.puzzleSetup.isDailyChallenge)
                    {
                        Globals.gameBehavior.puzzleSetup.dailyOptions = Norvitia.kTools.TryParseInt(data[dataId++]);
                    }
                }

                Globals.menuGameplay.isLoadingSaveGame = true;
            }
        }
        catch (Exception ex)
        {
            Globals.Log("LoadGame() - error loading current puzzle: " + ex.ToString());
        }

        return true;
    }

    /// <summary>
    /// Whole days elapsed since a fixed start date, reduced to 0–999. Example: 4473 days gives 473.
    /// </summary>
    public int GetDailyDay()
    {
        int day = (int)(DateTime.Now - new DateTime(2000, 1, 1)).TotalDays;

        day %= 1000;

        return day;
    }

    /// <summary>
    /// Chooses the daily puzzle from a day number: the last digit picks type, difficulty and file,
    /// and the remaining digits give the entry. Example: day 473 gives digit 3, so classic 9x9
    /// Medium from d_9_M, entry 47. Also builds the localized prompt text. A negative custom day
    /// uses today's number.
    /// </summary>
    public bool GetDailyPuzzleDetails(int customDayOfCurrentDailyGame, out string theFilename, out PuzzleSetup.SudokuType theType, out PuzzleSetup.Difficulty theDiff,
        out string dailyText, out int levelno)
    {
        int day = GetDailyDay();

        if (customDayOfCurrentDailyGame > -1)
        {
            day = customDayOfCurrentDailyGame;
        }

        // Get the last number
        int difficulty = day % 10;
        string difficultyText = string.Empty;
        levelno = 0;

        if (Globals.dailyManager.HaveCompletedTodaysPuzzle())
        {
            dailyText = Globals.textManager.GetText("TODAYS CHALLENGE COMPLETED");
        }
        else
        {
            dailyText = Globals.textManager.GetText("TODAYS CHALLENGE");
        }
        theFilename = string.Empty;
        theType = PuzzleSetup.SudokuType.Sudoku9x9;
        theDiff = PuzzleSetup.Difficulty.Easiest;
        switch (difficulty)
        {
            case 0:
            case 3:
            case 7: difficultyText = "9x9 '" + Globals.textManager.GetText("DIFF MEDIUM") + "'"; theFilename = "d_9_M"; theType = PuzzleSetup.SudokuType.Sudoku9x9; theDiff = PuzzleSetup.Difficulty.Medium; break;
            case 1: difficultyText = "6x6 '" + Globals.textManager.GetText("DIFF HARDEST") + "'"; theFilename = "d_6_VH"; theType = PuzzleSetup.SudokuType.Sudoku6x6; theDiff = PuzzleSetup.Difficulty.Hardest; break;
            case 2: difficultyText = Globals.textManager.GetText("WORDOKU") + " '" + Globals.textManager.GetText("DIFF EASIEST") + "'"; theFilename = "d_w_VE"; theType = PuzzleSetup.SudokuType.Wordoku; theDiff = PuzzleSetup.Difficulty.Easiest; break;
            case 4: difficultyText = "9x9 '" + Globals.textManager.GetText("DIFF EASIEST") + "'"; theFilename = "d_9_VE"; theType = PuzzleSetup.SudokuType.Sudoku9x9; theDiff = PuzzleSetup.Difficulty.Easiest; break;
            case 5: difficultyText = "6x6 '" + Globals.textManager.GetText("DIFF MEDIUM") + "'"; theFilename = "d_6_M"; theType = PuzzleSetup.SudokuType.Sudoku6x6; theDiff = PuzzleSetup.Difficulty.Medium; break;
            case 6: difficultyText = "9x9 '" + Globals.textManager.GetText("DIFF HARDEST") + "'"; theFilename = "d_9_VH"; theType = PuzzleSetup.SudokuType.Sudoku9x9; theDiff = PuzzleSetup.Difficulty.Hardest; break;
            case 8: difficultyText = Globals.textManager.GetText("WORDOKU") + " '" + Globals.textManager.GetText("DIFF MEDIUM") + "'"; theFilename = "d_w_M"; theType = PuzzleSetup.SudokuType.Wordoku; theDiff = PuzzleSetup.Difficulty.Medium; break;
            case 9: difficultyText = "6x6 '" + Globals.textManager.GetText("DIFF EASIEST") + "'"; theFilename = "d_6_VE"; theType = PuzzleSetup.SudokuType.Sudoku6x6; theDiff = PuzzleSetup.Difficulty.Easiest; break;
            default:
                Globals.Log("WARNING: MenuSelectMode.ButtonDailyChallenge() Wrong number: " + difficulty);
                return false;
        }

        levelno = day / 10;
        // Only matters for custom days of 1000 or more; it keeps levels in 0–99.
        while (levelno > 99)
        {
            levelno = levelno - 100;
        }

        // Each # in the localized text becomes a line break, an inline code and the mode label.
        dailyText = dailyText.Replace("#", "\n" + "^cFF0F" + (difficultyText));
        if (Globals.gameBehavior.puzzleSetup.dailyOptions == 1)
        {
            dailyText = dailyText + "\n" + Globals.textManager.GetText("AUTONOTES ENABLED");
        }
        dailyText = dailyText + "\n" + "\n" + "^cFFFF";
        if (Globals.dailyManager.HaveCompletedTodaysPuzzle())
        {
            dailyText = dailyText + Globals.textManager.GetText("ASK PLAY AGAIN");
        }
        else
        {
            dailyText = dailyText + Globals.textManager.GetText("ASK PLAY NOW");
        }

        return true;
    }

    /// <summary>
    /// "0" marks the slot for daily or the current type as holding no saved game; other types are
    /// only logged.
    /// </summary>
    public void ClearGameplaySave()
    {
        if (Globals.gameBehavior.puzzleSetup.isDailyChallenge)
        {
            Globals.savegame.currentDailyGame = "0";
        }
        else if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku9x9)
        {
            Globals.savegame.currentClassicGame = "0";
        }
        else if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
        {
            Globals.savegame.current6x6Game = "0";
        }
        else if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Wordoku)
        {
            Globals.savegame.currentWordokuGame = "0";
        }
        else if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
        {
            Globals.savegame.currentKillerGame = "0";
        }
        else
        {
            Globals.Log("Legg til ClearGameplaySave av denne moden");
        }
    }
}
