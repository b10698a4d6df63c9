using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Game tests share the engine's and the game's statics, so none of them run in parallel.
    /// </summary>
    [CollectionDefinition("Game", DisableParallelization = true)]
    public class GameCollection
    {
    }

    /// <summary>
    /// Helpers for tests that run the game through the host (GameSession), as a player types commands.
    /// </summary>
    public static class TestGame
    {
        /// <summary>
        /// A new empty data folder (PlayerPrefs, cache): a first launch.
        /// </summary>
        public static string NewDataFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Starts the game as a new process would; a fresh data folder unless one is given; offline unless a server is given.
        /// </summary>
        public static GameSession Start(string data = null, string platform = "desktop", string server = null)
        {
            return GameSession.Start(new HostOptions { DataPath = data ?? NewDataFolder(), Platform = platform, ServerUrl = server });
        }

        /// <summary>
        /// Runs the commands in order and returns the last screen; fails on a command the host refused.
        /// </summary>
        public static string Do(this GameSession session, params string[] commands)
        {
            string screen = session.Screen();
            foreach (string command in commands)
            {
                screen = session.Run(command);
                Assert.True(screen.StartsWith("=="), "'" + command + "' was refused:\n" + screen);
            }
            return screen;
        }

        /// <summary>
        /// From the main menu: picks the mode (classic, mini, word or killer) and difficulty in the select-mode
        /// combos, starts the game and answers NO to the first-game quick help.
        /// </summary>
        public static string StartGame(this GameSession session, string mode = "classic", string difficulty = "Easiest")
        {
            string button = mode == "classic" ? "ButtonClassic" : mode == "mini" ? "ButtonMini" : mode == "word" ? "ButtonWordoku" : "ButtonKiller";
            session.Do("press MainMenu ButtonPlay", "press SelectMode ButtonComboGameMode", "press SelectMode " + button,
                       "press SelectMode ButtonComboDifficulty", "press SelectMode ButtonDiff" + difficulty, "press SelectMode ButtonStartGame");
            string screen = session.Screen();
            if (screen.Contains("[quick help box]"))
                screen = session.Do("press mbQuickHelp ButtonCancel");
            Assert.Equal("Gameplay", session.Menu);
            return screen;
        }

        /// <summary>
        /// Enters the loaded puzzle's solution with number buttons and taps (leave = cells to keep open).
        /// </summary>
        public static string Solve(this GameSession session, int leave = 0)
        {
            return session.Do(session.SolveCommands(leave).ToArray());
        }
    }
}
