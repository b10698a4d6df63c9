/*
 * These tests play the game through a GameSession from TestGame.Start, sending command strings
 * such as "press Menu Button", "tap col row", "hold", "drag", "key Escape" and "resize w h" with
 * Do. Do returns the printed screen, and the tests check that text. The helpers at the end read
 * the board, single cells, empty cells and notes from that text, and the tests compare them with
 * s.Solution() and with state reached through the static Globals. Each test starts its own
 * session. The class is in xunit's "Game" collection, so it does not run at the same time as other
 * classes in that collection that share this game state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Gameplay as a player plays it through the host: modes, word and killer sudoku, notes, undo, hints,
    /// the in-game menus, window resize, the back key and the keyboard's number entry.
    /// </summary>
    [Collection("Game")]
    public class GameplayTests
    {
        /// <summary>
        /// Commands that press the message box's confirm and cancel buttons; many flows below
        /// answer a question box with them.
        /// </summary>
        const string Yes = "press the_messageBoxBehavior ButtonConfirm", No = "press the_messageBoxBehavior ButtonCancel";

        /// <summary>
        /// Looks up the game's own text for a key, so assertions on questions and tips do not
        /// hard-code their wording.
        /// </summary>
        static string Text(string key) => Globals.textManager.GetText(key);

        [Fact]
        public void ModeAndDifficultyAreChosenWithEasierAndHarderOnlyForClassic()
        {
            GameSession s = TestGame.Start();
            s.Do("press MainMenu ButtonPlay", "press SelectMode ButtonComboDifficulty");
            Assert.Contains("textDifficulty: Harder", s.Do("press SelectMode ButtonDiffHarder"));

            // Switching to Killer while Harder is chosen changes the shown difficulty to Hardest.
            Assert.Contains("textDifficulty: Hardest", s.Do("press SelectMode ButtonComboGameMode", "press SelectMode ButtonKiller"));
            s.Do("press SelectMode ButtonComboDifficulty");
            // Pressing Harder in Killer mode gets a reply starting "hidden:" instead of a press,
            // which shows the button is not offered.
            Assert.StartsWith("hidden: SelectMode ButtonDiffHarder", s.Run("press SelectMode ButtonDiffHarder"));
            s.Do("press SelectMode ButtonDiffMedium", "press SelectMode ButtonStartGame");
            // The quick help box is closed only when it is on screen, so the test passes whether
            // or not it appears.
            if (s.Screen().Contains("[quick help box]")) s.Do("press mbQuickHelp ButtonCancel");

            Assert.Contains("board: Killer Medium puzzle #1", s.Screen());
        }

        [Fact]
        public void WordSudokuShowsLettersRevealsTheWordAfterYesAndShowsItOnTheWinWindow()
        {
            GameSession s = TestGame.Start();
            string screen = s.StartGame("word");
            string word = Globals.gameBehavior.GetWordokuWord();
            // In word sudoku the number buttons show capital letters.
            Assert.Matches(@"Button1\([A-Z]\) Button2\([A-Z]\)", screen);
            // Every cell is a capital letter or "." and may carry the "!" red mark.
            Assert.All(Grid(screen).Cast<string>(), c => Assert.Matches("^[A-Z.]!?$", c));

            Assert.Contains(Text("ASK SHOW WORD"), s.Do("press Gameplay ButtonMenu", "press Gameplay ButtonShowWordokuWord"));
            screen = s.Do(Yes);

            // After Yes, the cells on the main diagonal, (1,1) through (9,9), spell the word.
            Assert.Equal(word, string.Concat(Enumerable.Range(1, 9).Select(i => Cell(screen, i, i))));
            Assert.Contains("[second star given up]", screen);
            // Solve returns the win screen, which quotes the word.
            Assert.Contains("\"" + word + "\"", s.Solve());
        }

        [Fact]
        public void KillerShowsCagesSumsRemainingSumsAndACombinationsWindowToDragAndClose()
        {
            GameSession s = TestGame.Start();
            string screen = s.StartGame("killer");
            // The first row starts with an empty cell and further along shows cage letters,
            // starting with a.
            Assert.Matches(@"  1  \. .*   a [a-z]", screen);
            // sum is cage a's total from the "sums:" line. n is the solution digit at column 1,
            // row 1, since Solution is indexed [x, y] from 0.
            int sum = int.Parse(Regex.Match(screen, @"sums: a=(\d+) ").Groups[1].Value), n = s.Solution()[0, 0];

            // Enters the right digit in cell 1,1, then turns on remaining sums in the settings.
            s.Do("press Gameplay Button" + n, "tap 1 1", "press Gameplay ButtonMenu", "press Gameplay ButtonSettings", "click toggleRemainingSum");
            // Escape closes the menu, and cage a's sum drops by the entered digit: for example,
            // a=15 with n=4 shows a=11.
            Assert.Contains("sums: a=" + (sum - n) + " ", s.Do("key Escape"));

            screen = s.Do("hold 1 1");
            Assert.Contains("textCombinations: ", screen);
            var at = Regex.Match(screen, @"combinations window at (-?\d+),(-?\d+)");
            Assert.True(at.Success, screen);
            // Dragging moves the window by the drag offset: a window at 100,20 dragged by -100 -50
            // ends at 0,-30.
            screen = s.Do("drag -100 -50");
            Assert.Contains("combinations window at " + (int.Parse(at.Groups[1].Value) - 100) + "," + (int.Parse(at.Groups[2].Value) - 50), screen);
            Assert.DoesNotContain("combinations window", s.Do("press prefabCombinationWindow ButtonCloseCombinationWindow"));
        }

        [Fact]
        public void NotesAreToggledFilledOnceAndClearedAndAutoNotesAskFirst()
        {
            GameSession s = TestGame.Start();
            var (x, y) = EmptyCells(s.StartGame()).First();

            // In notes mode, selecting 2 and tapping, then selecting 6 and tapping the same cell,
            // leaves the note "26".
            string screen = s.Do("press Gameplay ButtonNotes", "press Gameplay Button2", $"tap {x} {y}", "press Gameplay Button6", $"tap {x} {y}");
            Assert.Contains("[notes mode]", screen);
            Assert.Contains($" {x},{y}=26", screen);

            screen = s.Do("press Gameplay ButtonNotes", "press Gameplay ButtonGameplayMenu", "press Gameplay ButtonFillNotesOnce");
            // Filling notes once gives every empty cell a note entry.
            Assert.Equal(EmptyCells(screen).Count(), Notes(screen).Count);
            // After clearing all notes, the notes line is gone from the screen.
            Assert.DoesNotContain("notes (col,row)", s.Do("press Gameplay ButtonGameplayMenu", "press Gameplay ButtonClearAllNotes"));

            // Turning on auto notes asks first; after Yes, every empty cell has notes.
            Assert.Contains(Text("ASK ENABLE AUTONOTES"), s.Do("click toggleAutoNotes"));
            screen = s.Do(Yes);
            Assert.Contains("[auto notes]", screen);
            Assert.Equal(EmptyCells(screen).Count(), Notes(screen).Count);
        }

        [Fact]
        public void UndoTakesBackANumberWithTheNotesUnderItThenTheNote()
        {
            GameSession s = TestGame.Start();
            var (x, y) = EmptyCells(s.StartGame()).First();
            int n = s.Solution()[x - 1, y - 1];
            // Puts note 1 in the cell, leaves notes mode, then enters the cell's right number over
            // it.
            string screen = s.Do("press Gameplay ButtonNotes", "press Gameplay Button1", $"tap {x} {y}", "press Gameplay ButtonNotes",
                                 "press Gameplay Button" + n, $"tap {x} {y}");
            Assert.Equal(n.ToString(), Cell(screen, x, y));

            // The first undo empties the cell and brings back note 1; the second undo removes the
            // note too.
            screen = s.Do("press Gameplay ButtonUndo");
            Assert.Equal(".", Cell(screen, x, y));
            Assert.Equal("1", Notes(screen)[(x, y)]);
            Assert.Empty(Notes(s.Do("press Gameplay ButtonUndo")));
        }

        [Fact]
        public void AHintAsksThenRevealsTheTappedCellButNotInTheDailyChallenge()
        {
            GameSession s = TestGame.Start();
            var (x, y) = EmptyCells(s.StartGame()).First();
            // A hint takes two questions, then waits for a tap on the cell to reveal.
            Assert.Contains(Text("ASK GET HINT"), s.Do("press Gameplay ButtonGameplayMenu", "press Gameplay ButtonGetHint"));
            Assert.Contains(Text("ASK REVEAL CELL"), s.Do(Yes));
            Assert.Contains("[tap a cell to reveal]", s.Do(Yes));

            string screen = s.Do($"tap {x} {y}");
            // The tapped cell shows its solution digit, and the second star is given up.
            Assert.Equal(s.Solution()[x - 1, y - 1].ToString(), Cell(screen, x, y));
            Assert.Contains("[second star given up]", screen);

            // Goes back to the menu and starts the daily challenge, answering its question with
            // Yes.
            s.Do("press Gameplay ButtonMenu", "press Gameplay ButtonBackToMenu", "press MainMenu ButtonPlay", "press SelectMode ButtonDailyChallenge", Yes);
            if (s.Screen().Contains("[quick help box]")) s.Do("press mbQuickHelp ButtonCancel");
            Assert.Contains("daily challenge", s.Screen());
            // In the daily challenge the hint button raises no message box.
            Assert.DoesNotContain("[message box]", s.Do("press Gameplay ButtonGameplayMenu", "press Gameplay ButtonGetHint"));
        }

        [Fact]
        public void InGameMenusShowInfoAndTipsAndRestartAndSkipAskFirst()
        {
            GameSession s = TestGame.Start();
            var (x, y) = EmptyCells(s.StartGame()).First();
            // A correct digit is entered so that the restart has something to clear.
            s.Do("press Gameplay Button" + s.Solution()[x - 1, y - 1], $"tap {x} {y}");

            string menu = s.Do("key Escape");
            Assert.Contains("textMenuPuzzleInfo: Puzzle # 1 (", menu);
            // The button that shows the word is not in the menu of a classic game.
            Assert.DoesNotContain("ButtonShowWordokuWord", menu);
            Assert.Contains(Text("ASK RESTART"), s.Do("press Gameplay ButtonRestart"));
            // After Yes to the restart question, the entered cell is empty again.
            Assert.Equal(".", Cell(s.Do(Yes), x, y));

            Assert.Contains(Text("MSG SKIP"), s.Do("key Escape", "press Gameplay ButtonSkip"));
            // Skipping, after Yes, moves on to puzzle #2.
            Assert.Contains("puzzle #2", s.Do(Yes));

            // The gameplay menu shows the first overall tip, and Escape closes it.
            Assert.Contains("textMenuGameplay: " + Text("GAMETIP OVERALL 1"), s.Do("press Gameplay ButtonGameplayMenu"));
            Assert.DoesNotContain("textMenuGameplay", s.Do("key Escape"));
        }

        [Fact]
        public void AResizedWindowRecomputesLayoutBoardAndAnchors()
        {
            GameSession s = TestGame.Start();
            var (x, y) = EmptyCells(s.StartGame()).First();
            HelperBoardStretch board = Globals.gameBehavior.helperBoardStretch9;
            // The anchor position and the click cell for x = 100 are read before the resize so
            // they can be compared afterwards.
            float anchorY = Globals.menuSelectMode.anchorSeeAllButton.transform.localPosition.y, cellX = board.GetClickCellX(100f);

            Assert.Contains("[screen] 960x640 LessThan2_3, visible 960x640", s.Do("resize 960 640"));

            // The see-all anchor ends exactly 160 units lower after the resize.
            Assert.Equal(anchorY - 160f, Globals.menuSelectMode.anchorSeeAllButton.transform.localPosition.y);
            Assert.NotEqual(cellX, board.GetClickCellX(100f));
            int n = s.Solution()[x - 1, y - 1];
            // Number entry still lands in the tapped cell after the new layout.
            Assert.Equal(n.ToString(), Cell(s.Do("press Gameplay Button" + n, $"tap {x} {y}"), x, y));
        }

        [Fact]
        public void TheBackKeyLeavesEveryScreenAndMessageBoxesAnswerReturnAndEscape()
        {
            GameSession s = TestGame.Start();
            // Each step is "command>menu": the command to send, then the name s.Menu must report
            // after it.
            string[] steps =
            {
                "press MainMenu ButtonSettings>Settings", "key Escape>Main", "press MainMenu ButtonUpgrade>Upgrade", "key Escape>Main",
                "press MainMenu ButtonHelp>HelpSelectMode", "press HelpSelectMode ButtonHowToPlay>HelpGameplay", "key Escape>HelpSelectMode",
                "press HelpSelectMode ButtonCredits>Credits", "key Escape>HelpSelectMode", "press HelpSelectMode ButtonConnect>Connect",
                "key Escape>HelpSelectMode", "key Escape>Main", "press MainMenu ButtonPlay>SelectMode",
                "press SelectMode ButtonSeeAllPuzzles>SelectPack", "click Pack1>SelectLevel", "key Return>SelectLevel", "key Escape>SelectPack",
                "key Escape>SelectMode", "press SelectMode ButtonStartGame>Gameplay", "key Escape>Gameplay",
                "press Gameplay ButtonGameplayMenu>Gameplay", "press Gameplay ButtonGoals>Goals", "key Escape>Gameplay",
                "key Escape>Gameplay", "press Gameplay ButtonBackToMenu>Main", "press MainMenu ButtonPlay>SelectMode",
                "press SelectMode ButtonStartGame>SelectMode", "key Escape>SelectMode", "key Escape>Main",
            };
            foreach (string step in steps)
            {
                string[] parts = step.Split('>');
                string screen = s.Do(parts[0]);
                // The message names the command that led to the wrong menu.
                Assert.True(parts[1] == s.Menu, parts[0] + " led to " + s.Menu);
                if (parts[0].StartsWith("key ")) Assert.DoesNotContain(" box]", screen);   // Return and Escape answered the boxes
            }
            // No back-key step quit the game.
            Assert.False(s.HasQuit);

            // The back key first closes the on-screen keyboard (the credits code), cancelled, and goes no further.
            s.Do(new[] { "press MainMenu ButtonHelp", "press HelpSelectMode ButtonCredits" }.Concat(Enumerable.Repeat("press Credits ButtonCode", 5)).Append(Yes).ToArray());
            // The keyboard is kept so its wasCanceled flag can be read after Escape.
            UnityEngine.TouchScreenKeyboard keyboard = UnityEngine.EngineHost.OpenKeyboard;
            Assert.DoesNotContain("[keyboard open]", s.Do("key Escape"));
            Assert.True(keyboard.wasCanceled);
            Assert.Equal("Credits", s.Menu);
        }

        [Fact]
        public void ArrowKeysStepTheSelectedNumberAndLettersPickTheirButtonInWordSudoku()
        {
            GameSession s = TestGame.Start();
            s.StartGame("word");

            Assert.Contains("selected: 2", s.Do("key UpArrow", "key RightArrow"));
            Assert.Contains("ButtonX(erase*)", s.Do("key DownArrow", "key LeftArrow"));
            Assert.Contains("selected: 9", s.Do("key DownArrow"));
            Assert.Contains("selected: 5", s.Do("key " + Globals.gameBehavior.GetWordokuLetter(5)));
        }

        #region Rules and edge cases

        [Fact]
        public void TheResumeQuestionYesKeepsTheGameAndNoMovesToTheNextPuzzle()
        {
            GameSession s = TestGame.Start();
            var (x, y) = EmptyCells(s.StartGame()).First();
            int n = s.Solution()[x - 1, y - 1];
            string[] again = { "press Gameplay ButtonMenu", "press Gameplay ButtonBackToMenu", "press MainMenu ButtonPlay", "press SelectMode ButtonStartGame" };
            s.Do("press Gameplay Button" + n, $"tap {x} {y}");

            // Starting again with a game in progress asks about "Puzzle # 1".
            Assert.Contains("Puzzle # 1", s.Do(again));
            string screen = s.Do(Yes);
            Assert.Contains("puzzle #1", screen);
            // Yes resumes the same puzzle with the entered digit still there.
            Assert.Equal(n.ToString(), Cell(screen, x, y));

            s.Do(again);
            screen = s.Do(No);
            // No starts the next puzzle instead.
            Assert.Contains("board: Sudoku9x9 Easiest puzzle #2", screen);
            Assert.Equal(3, Globals.savegame.numPuzzlesPlayed);
        }

        [Theory]
        [InlineData("hint")]
        [InlineData("auto notes")]
        public void AHintOrAutoNotesLeaveOneStarOfTwo(string aid)
        {
            GameSession s = TestGame.Start();
            var (x, y) = EmptyCells(s.StartGame()).First();
            // The hint path answers both questions and taps a cell. The auto notes path confirms
            // the toggle, then closes the menu.
            if (aid == "hint") s.Do("press Gameplay ButtonGameplayMenu", "press Gameplay ButtonGetHint", Yes, Yes, $"tap {x} {y}");
            else s.Do("press Gameplay ButtonGameplayMenu", "click toggleAutoNotes", Yes, "press Gameplay ButtonCloseIngameGameplayMenu");

            Assert.Contains("*** puzzle won *** stars: 1 of 2 (second star given up)", s.Solve());
        }

        [Fact]
        public void AFullKillerBoardWithWrongSumsSaysSoAndIsNotWon()
        {
            GameSession s = TestGame.Start();
            s.StartGame("killer");
            int[,] solution = s.Solution();
            // 1 and 2 swapped everywhere: every row, column and region still right, the cage sums not.
            var commands = new List<string>();
            // For each digit n, selects button n once and taps every cell whose swapped value is
            // n, so nine selections fill the board.
            for (int n = 1; n <= 9; n++)
            {
                commands.Add("press Gameplay Button" + n);
                for (int y = 0; y < 9; y++)
                    for (int x = 0; x < 9; x++)
                        if ((solution[x, y] == 1 ? 2 : solution[x, y] == 2 ? 1 : solution[x, y]) == n) commands.Add($"tap {x + 1} {y + 1}");
            }
            // All the moves go in one Do call, and only the final screen is checked.
            string screen = s.Do(commands.ToArray());

            Assert.Contains(Text("SUMS NOT CORRECT"), screen);
            Assert.DoesNotContain("puzzle won", screen);
            // The board is full, so the only problem left is the cage sums.
            Assert.Empty(EmptyCells(screen));
        }

        [Fact]
        public void OneUndoTakesBackANumberWithEveryNoteItsEntryRemoved()
        {
            GameSession s = TestGame.Start();
            // Turns on notes filled at the start and notes updated on entry, then leaves the
            // settings.
            s.Do("press MainMenu ButtonSettings", "click toggleFillNotesStart", "click toggleUpdateNotes", "key Escape");
            string screen = s.StartGame();
            var notes = Notes(screen);
            Assert.Equal(EmptyCells(screen).Count(), notes.Count);   // filled at the start
            int[,] solution = s.Solution();
            // A cell whose number is still a note in another cell of its row: entering it takes that note away.
            var (cell, other) = notes.Keys.SelectMany(c => notes.Keys.Where(o => o.y == c.y && o != c).Select(o => (c, o)))
                                     .First(p => notes[p.o].Contains(solution[p.c.x - 1, p.c.y - 1].ToString()));
            string digit = solution[cell.x - 1, cell.y - 1].ToString();

            // Entering the digit removes it from the other cell's note in the same row.
            Assert.DoesNotContain(digit, Notes(s.Do("press Gameplay Button" + digit, $"tap {cell.x} {cell.y}"))[other]);

            screen = s.Do("press Gameplay ButtonUndo");
            // One undo restores every note exactly as it was before the entry.
            Assert.Equal(notes, Notes(screen));
        }

        #endregion

        #region Reading the board off the screen

        /// <summary>The cells of the printed board, [column, row] from 0: a digit or letter, "." when empty, "!" after a red one.</summary>
        static string[,] Grid(string screen)
        {
            // The search starts at "board:". A row is a line of one or two spaces, a single digit
            // and two spaces, then the cells separated by spaces, with "|" region separators
            // dropped. For example, " 3  5 . | 7" gives 5, ., 7.
            var rows = Regex.Matches(screen.Substring(screen.IndexOf("board:")), @"^ {1,2}\d  (.*)$", RegexOptions.Multiline)
                            .Select(m => m.Groups[1].Value.Split(' ', StringSplitOptions.RemoveEmptyEntries).Where(t => t != "|").ToArray()).ToList();
            // The grid is square, sized by the row count, and each row must have at least that
            // many cells.
            var grid = new string[rows.Count, rows.Count];
            for (int y = 0; y < rows.Count; y++)
                for (int x = 0; x < rows.Count; x++)
                    grid[x, y] = rows[y][x];
            return grid;
        }

        /// <summary>
        /// Column and row count from 1; the "!" red mark is stripped, so a red 5 reads as "5".
        /// </summary>
        static string Cell(string screen, int col, int row) => Grid(screen)[col - 1, row - 1].TrimEnd('!');

        /// <summary>
        /// Yields 1-based positions of "." cells row by row, so First() is the leftmost empty cell
        /// of the topmost row that has one.
        /// </summary>
        static IEnumerable<(int x, int y)> EmptyCells(string screen)
        {
            string[,] grid = Grid(screen);
            for (int y = 0; y < grid.GetLength(1); y++)
                for (int x = 0; x < grid.GetLength(0); x++)
                    if (grid[x, y] == ".") yield return (x + 1, y + 1);
        }

        /// <summary>The notes of the empty cells, by (column, row) from 1.</summary>
        static Dictionary<(int x, int y), string> Notes(string screen)
        {
            var line = Regex.Match(screen, @"notes \(col,row\): (.*)");
            // Each space-separated entry "x,y=digits" becomes a key and a value: "3,1=26" gives
            // (3,1) → "26". With no notes line the result is an empty dictionary, which the checks
            // for no notes depend on.
            return line.Success ? line.Groups[1].Value.Split(' ').Select(n => n.Split('=', ','))
                                      .ToDictionary(p => (int.Parse(p[0]), int.Parse(p[1])), p => p[2])
                                : new Dictionary<(int, int), string>();
        }

        #endregion
    }
}
