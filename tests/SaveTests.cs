/*
 * Exercises the game's save classes against a fresh data folder for each test. The constructor
 * resets the engine host and rebuilds the global managers, and Dispose clears them and deletes the
 * folder, so no test sees another's saved state. A restart is played out by resetting the host and
 * building new managers, or by calling TestGame.Start again, before loading. Merging is tested by
 * encoding a second Savegame through a temporary save manager, storing that string in PlayerPrefs
 * and loading it as the cloud copy. Daily-challenge tests write prefixed keys directly, with dates
 * built from today's local date.
 */
using System;
using System.IO;
using Norvitia;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Saving and loading, merging another device's copy, the daily challenge and the goals, through
    /// the game's own save classes.
    /// </summary>
    [Collection("Game")]
    public class SaveTests : IDisposable
    {
        /// <summary>
        /// Temporary folder made for each test; it becomes EngineHost.DataPath and is deleted
        /// recursively in Dispose.
        /// </summary>
        private readonly string dataPath;

        public SaveTests()
        {
            // Reset comes first, so the data path and the managers built below are set on a
            // cleared host.
            EngineHost.Reset();
            dataPath = TestGame.NewDataFolder();
            EngineHost.DataPath = dataPath;
            NewGameState();
        }

        public void Dispose()
        {
            EngineHost.Reset();
            Globals.saveManager = null;
            Globals.dailyManager = null;
            Globals.norvitiaPlatform = null;
            // A new empty Savegame is left in the global rather than null after each test.
            Globals.savegame = new Savegame();
            Directory.Delete(dataPath, true);
        }

        /// <summary>
        /// The state a launch starts from, before it loads the save.
        /// </summary>
        private static void NewGameState()
        {
            Globals.savegame = new Savegame();
            Globals.saveManager = new NorvitiaSaveManager();
            Globals.dailyManager = new DailyManager();
            Globals.norvitiaPlatform = new NorvitiaPlatform();
            // The goal and accounts behaviours are cleared here, so only tests that call
            // TestGame.Start get a goal behaviour.
            Globals.goalBehavior = null;
            Globals.norvitiaAccountsBehavior = null;
        }

        /// <summary>
        /// Stores another device's savegame, encoded as the game sends it, under prefsKey.
        /// </summary>
        private static void StoreOtherCopy(Savegame copy, string prefsKey)
        {
            // The other copy is encoded while a fresh manager sits in Globals.saveManager, so the
            // string read back comes from that manager. The test's own manager is put back
            // afterwards.
            NorvitiaSaveManager local = Globals.saveManager;
            Globals.saveManager = new NorvitiaSaveManager();
            copy._Save();
            PlayerPrefs.SetString(prefsKey, Globals.saveManager.GetSaveAsString());
            Globals.saveManager = local;
        }

        private static int DateAsInt(int daysFromToday)
        {
            DateTime day = DateTime.Now.AddDays(daysFromToday);
            // Packs the local date as one decimal year-month-day number. Month and day each take
            // two digits, so a later day always gives a larger number. AddDays handles month and
            // year ends: one day back from the first of a month gives the last day of the month
            // before.
            return day.Year * 10000 + day.Month * 100 + day.Day;
        }

        [Fact]
        public void SavedProgressComesBackAfterARestart()
        {
            Savegame saved = Globals.savegame;
            saved.score = 42;
            saved.showTime = false;
            saved.lastShownFullscreenAd = 99.5f;
            saved.currentClassicGame = "3,1,4,1,5";
            saved.bit9x9Easy1.SetBit(17, true);
            Globals.saveManager.Save(false);
            PlayerPrefs.Save();

            EngineHost.Reset();
            NewGameState();
            // Loading on new managers after EngineHost.Reset plays the part of an app restart;
            // only what Save and PlayerPrefs.Save wrote can come back.
            Globals.saveManager.Load(NorvitiaSave.SaveType.Local);

            Savegame loaded = Globals.savegame;
            Assert.True(loaded.hasSavegame);
            Assert.Equal(42, loaded.score);
            Assert.False(loaded.showTime);
            Assert.Equal(99.5f, loaded.lastShownFullscreenAd);
            Assert.Equal("3,1,4,1,5", loaded.currentClassicGame);
            // Bit 17 must be set and its neighbour 16 unset, so a shifted bitfield fails the test.
            Assert.True(loaded.bit9x9Easy1.GetBit(17));
            Assert.False(loaded.bit9x9Easy1.GetBit(16));
        }

        [Fact]
        public void AnotherDevicesCopyIsMergedByEachRule()
        {
            Savegame local = Globals.savegame;
            local.score = 10;
            local.numPuzzlesCompleted = 8;
            local.installDate = 20210101;
            local.hasShownHelp6x6 = true;
            local.rateShow = true;
            local.colorSchemeGameplay = 1;
            local.langId = 2;
            local.bit9x9Easy1.SetBit(5, true);
            Globals.saveManager.Save(false);

            Savegame other = new Savegame();
            other.score = 30;
            other.numPuzzlesCompleted = 3;
            other.installDate = 20200101;
            other.hasShownHelp9x9 = true;
            other.rateShow = false;
            other.colorSchemeGameplay = 2;
            other.langId = 7;
            other.bit9x9Easy1.SetBit(9, true);
            // Stored under c.save and then loaded as the Cloud save type; the assertions below
            // expect each field to merge by its rule.
            StoreOtherCopy(other, "c.save");

            Globals.saveManager.Load(NorvitiaSave.SaveType.Cloud);

            Savegame merged = Globals.savegame;
            Assert.Equal(30, merged.score);                 // Highest
            Assert.Equal(8, merged.numPuzzlesCompleted);    // Highest
            Assert.Equal(20200101, merged.installDate);     // Lowest
            Assert.True(merged.hasShownHelp9x9);            // Highest: true wins
            Assert.True(merged.hasShownHelp6x6);
            Assert.False(merged.rateShow);                  // Lowest: false wins
            Assert.Equal(2, merged.colorSchemeGameplay);    // CurrentSavetype: the other copy
            Assert.Equal(2, merged.langId);                 // Local: this device only
            Assert.True(merged.bit9x9Easy1.GetBit(5));      // SpecialMergeLocalAndCloudStars
            Assert.True(merged.bit9x9Easy1.GetBit(9));
            Assert.False(merged.bit9x9Easy1.GetBit(6));
        }

        [Fact]
        public void DailyWinCountsOnceBuildsAStreakAndBreaksAfterAMissedDay()
        {
            DailyManager daily = Globals.dailyManager;
            // Last played yesterday with a streak of 2, so today's first completion extends the
            // streak to 3, and the second call returns 0 because the win counts once.
            NorvitiaSave.SetInt("s.lastPlayedDate", DateAsInt(-1));
            NorvitiaSave.SetInt("s.dailyStreak", 2);
            daily.Load("s", NorvitiaSave.SaveType.Local);

            Assert.True(daily.IsThisANewDay());
            Assert.Equal(3, daily.ReportCompletion());
            Assert.Equal(0, daily.ReportCompletion());
            Assert.True(daily.HaveCompletedTodaysPuzzle());
            Assert.False(daily.IsThisANewDay());
            Assert.Equal(3, daily.GetStreak(true));

            // A last-played date two days back means a day was missed: after reloading, the streak
            // reads 0 and the next completion starts again at 1.
            NorvitiaSave.SetInt("s.lastPlayedDate", DateAsInt(-2));
            daily.Load("s", NorvitiaSave.SaveType.Local);

            Assert.Equal(0, daily.GetStreak(true));
            Assert.Equal(1, daily.ReportCompletion());
        }

        [Fact]
        public void GoalCompletesOncePaysOnceAndSurvivesARestart()
        {
            TestGame.Start(dataPath);
            Goal goal = Globals.goalBehavior.GetGoal("WIN A PUZZLE");
            int score = Globals.savegame.score;

            // The same win is reported twice; the score check below shows the reward is paid only
            // once.
            Globals.goalBehavior.ReportPuzzleWon(PuzzleSetup.SudokuType.Sudoku9x9, PuzzleSetup.Difficulty.Easiest, 10, true, false);
            Globals.goalBehavior.ReportPuzzleWon(PuzzleSetup.SudokuType.Sudoku9x9, PuzzleSetup.Difficulty.Easiest, 10, true, false);

            Assert.True(goal.obtained);
            Assert.Equal(score + goal.starReward, Globals.savegame.score);
            Globals.saveManager.Save(false);
            PlayerPrefs.Save();

            // Starts again from the same folder. The goal stays obtained but is not reported as
            // just completed, and the score still holds a single reward.
            TestGame.Start(dataPath);
            Goal loaded = Globals.goalBehavior.GetGoal("WIN A PUZZLE");

            Assert.True(loaded.obtained);
            Assert.False(loaded.CheckJustCompleted());
            Assert.Equal(score + goal.starReward, Globals.savegame.score);
        }
    }
}
