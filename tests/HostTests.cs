/*
 * Drives the game through GameSession as a player would: each test starts a session with
 * TestGame.Start, sends text commands through Do, Run, StartGame or Solve, and checks the screen
 * text they return together with the session's Menu, Errors and HasQuit. The Game collection keeps
 * these tests from running in parallel with the other classes in that collection, which matters
 * because they read static state such as Globals. A test that checks persistence reuses one data
 * folder across two Start calls, the second acting as the next launch.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// What a player does in the game, through the host: typed commands in, the screen as text out.
    /// </summary>
    [Collection("Game")]
    public class HostTests
    {
        [Fact]
        public void StartReachesTheMainMenuWithItsButtons()
        {
            GameSession session = TestGame.Start();
            string screen = session.Screen();

            // A fresh start lands on the main menu, whose screen opens with its heading and also
            // lists the scheduled notifications.
            Assert.StartsWith("== Main ==", screen);
            Assert.Contains("press MainMenu: ", screen);
            Assert.Contains("ButtonPlay", screen);
            Assert.Contains("[notifications] in ", screen);
            Assert.Empty(session.Errors);
        }

        [Fact]
        public void AClassicGameStartedFromTheMenusIsWonThroughTaps()
        {
            GameSession session = TestGame.Start();
            string screen = session.StartGame("classic");
            Assert.Contains("board: Sudoku9x9 Easiest puzzle #1", screen);

            // Solve plays the whole board through taps and returns the screen that follows the
            // last one.
            screen = session.Solve();

            Assert.Contains("*** puzzle won *** stars: 2 of 2", screen);
            Assert.Matches(new Regex(@"textWinTime: .*\d\d:\d\d"), screen);
            Assert.Contains("ButtonWonNextLevel", screen);
            // The win also stores a time above zero, read back here through LoadLevelTime(1, 0,
            // Local).
            Assert.True(Globals.gameBehavior.LoadLevelTime(1, 0, NorvitiaSave.SaveType.Local) > 0);
            Assert.Empty(session.Errors);
        }

        [Fact]
        public void AKillerGameIsWonThroughTaps()
        {
            GameSession session = TestGame.Start();
            Assert.Contains("board: Killer", session.StartGame("killer"));

            string screen = session.Solve();

            Assert.Contains("*** puzzle won ***", screen);
            Assert.Empty(session.Errors);
        }

        [Fact]
        public void QuittingMidGameResumesThatGameOnTheNextStart()
        {
            string data = TestGame.NewDataFolder();
            GameSession session = TestGame.Start(data);
            session.StartGame("classic");
            // Only the first two solving commands are entered, so the board is part-filled and
            // differs from a fresh puzzle when compared after the restart.
            var commands = session.SolveCommands();
            session.Do(commands[0], commands[1]);
            string board = Board(session.Screen());
            // quit ends this session, so the next Start on the same folder acts as a relaunch and
            // must restore the game in progress.
            session.Run("quit");
            Assert.True(session.HasQuit);

            GameSession again = TestGame.Start(data);

            Assert.Equal("Gameplay", again.Menu);
            Assert.Equal(board, Board(again.Screen()));
        }

        [Fact]
        public void SelectingPackAndLevelOpensThatLevel()
        {
            GameSession session = TestGame.Start();
            string screen = session.Do("press MainMenu ButtonPlay", "press SelectMode ButtonSeeAllPuzzles");
            Assert.Contains("Pack1(A 0%)", screen);

            screen = session.Do("click Pack1");
            Assert.Equal("SelectLevel", session.Menu);
            // Level entries read index:#number time stars, so index 4 is puzzle #5, still unplayed
            // and therefore shown with dashes.
            Assert.Contains("4:#5 --:-- --", screen);

            // The box shown with the level list is confirmed before the level can be clicked;
            // quick help shows only on some first games, hence the conditional cancel.
            session.Do("press the_messageBoxBehavior ButtonConfirm", "click 4");
            if (session.Screen().Contains("[quick help box]")) session.Do("press mbQuickHelp ButtonCancel");

            Assert.Equal("Gameplay", session.Menu);
            Assert.Contains("board: Sudoku9x9 Easiest puzzle #5", session.Screen());
        }

        [Fact]
        public void TheReadmeSessionWinsTheFirstMiniPuzzle()
        {
            string readme = File.ReadAllText(FindReadme());
            // The README's command block is found by its first indented line and ends at the first
            // blank line; each of its lines becomes one command once its indent is trimmed.
            int start = readme.IndexOf("    press MainMenu ButtonPlay");
            string[] commands = readme.Substring(start, readme.IndexOf("\n\n", start) - start).Split('\n');
            GameSession session = TestGame.Start();

            string screen = session.Do(Array.ConvertAll(commands, c => c.Trim()));

            Assert.Contains("*** puzzle won *** stars: 2 of 2", screen);
        }

        private static string FindReadme()
        {
            // Walks up from the test binaries' folder to the nearest folder that holds README.md.
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "README.md"))) dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, "README.md");
        }

        /// <summary>
        /// The grid of the board on a screen (the lines after the board's heading).
        /// </summary>
        private static string Board(string screen)
        {
            // Starts at the newline after the board heading, so the heading with its puzzle name
            // is left out and only the grid lines up to the numbers row are compared.
            int start = screen.IndexOf('\n', screen.IndexOf("board:"));
            return screen.Substring(start, screen.IndexOf("  numbers:", start) - start);
        }
    }
}
