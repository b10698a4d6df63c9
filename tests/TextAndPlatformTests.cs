/*
 * Checks text lookup and the level limit through the game's own classes rather than the host. Each
 * test starts from reset engine and game statics, a fresh Savegame set to English, and new
 * platform, language and text managers. Dispose clears the added Texts/no resource and resets
 * again, so the next test in the non-parallel Game collection starts clean.
 */
using System;
using Norvitia;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Texts, language switching and the free level limit, through the game's own classes.
    /// </summary>
    [Collection("Game")]
    public class TextAndPlatformTests : IDisposable
    {
        public TextAndPlatformTests()
        {
            // Resetting first keeps state left by an earlier test in the collection out of this
            // one.
            ResetStatics();
            Globals.savegame = new Savegame();
            Globals.savegame.langId = LanguageManager.ENGLISH;
            Globals.norvitiaPlatform = new NorvitiaPlatform();
            Globals.languageManager = new LanguageManager();
            Globals.textManager = new TextManager();
            Globals.textManager.Refresh();
        }

        public void Dispose()
        {
            EngineHost.AddResource("Texts/no", null);
            ResetStatics();
        }

        private static void ResetStatics()
        {
            EngineHost.Reset();
            TextManager.ListLocalizeText.Clear();
            LanguageManager.ListGuiAnchor.Clear();
            Globals.savegame = new Savegame();
            Globals.norvitiaPlatform = null;
            Globals.languageManager = null;
            Globals.textManager = null;
            Globals.gameBehavior = null;
            Globals.goalBehavior = null;
        }

        [Fact]
        public void KeyMissingInLanguageFallsBackToEnglish()
        {
            // A Norwegian table with one text only.
            EngineHost.AddResource("Texts/no", new TextAsset("# partial\nYES=Ja\n"));
            // One step on from English is expected to load the Texts/no table added above.
            Globals.languageManager.SelectNextLanguage();

            // The lowercase key still finds YES, so the lookup ignores case.
            Assert.Equal("Ja", Globals.textManager.GetText("yes"));
            // The partial table lacks this key, so the English text is expected.
            Assert.Equal("Restart this puzzle?", Globals.textManager.GetText("ASK RESTART"));
        }

        [Fact]
        public void FreePlayerPastLastFreeLevelWrapsToFirst()
        {
            GameBehavior game = new GameObject("Game").AddComponent<GameBehavior>();
            game.puzzleSetup.sudokuType = PuzzleSetup.SudokuType.Sudoku9x9;
            game.puzzleSetup.difficulty = PuzzleSetup.Difficulty.Medium;
            game.puzzleSetup.packNo = 1;
            game.puzzleSetup.levelNo = 98;
            game.CurrentPlayedLevel = 98;

            game.SetNextLevel();
            Assert.Equal(99, game.CurrentPlayedLevel);

            // The fresh Savegame makes a free player, so stepping past level 99 wraps to level 0
            // of pack 1.
            game.SetNextLevel();
            Assert.Equal(0, game.CurrentPlayedLevel);
            Assert.Equal(1, game.puzzleSetup.packNo);
            Assert.Equal(0, game.puzzleSetup.levelNo);
        }
    }
}
