/*
 * Walks through the menus with GameSession commands and checks both the screen text and the save
 * and goal state kept in Globals. Small helpers replay fixed command sequences: Daily opens the
 * daily challenge, Code reaches the credits code entry, Next plays the following level and Board
 * cuts the grid out of a screen. Tests that need the internet start a StandInServer through
 * Server, which writes the given feed files into a new folder; xUnit builds a new instance for
 * each test and calls Dispose after it, which stops that server and deletes the folder. Several
 * tests restart TestGame on the same data folder to check what was saved.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using StandIn;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The menus as a player uses them through the host: start and resume, packs and levels, the daily challenge,
    /// goals, settings, help, credits and its codes, connect, upgrade and the rate prompt.
    /// </summary>
    [Collection("Game")]
    public class MenuTests : IDisposable
    {
        /// <summary>
        /// Confirms whichever message box is open; most flows here pass through one.
        /// </summary>
        const string Ok = "press the_messageBoxBehavior ButtonConfirm";
        /// <summary>
        /// The rating question's label line, used to tell whether the rate prompt is on screen.
        /// </summary>
        const string Rate = "LabelMessageRate: Do you enjoy the game?";
        /// <summary>
        /// Set only by Server, so both stay null in offline tests and Dispose then skips them.
        /// </summary>
        StandInServer server;
        string feed;

        public void Dispose()
        {
            server?.Stop();
            if (feed != null) Directory.Delete(feed, true);
        }

        /// <summary>A stand-in server on a free port (a store platform then has the internet), with these feed files.</summary>
        string Server(params (string name, string text)[] files)
        {
            // NewDataFolder serves here only to get a fresh empty folder to serve the feed files
            // from.
            feed = TestGame.NewDataFolder();
            foreach (var (name, text) in files) File.WriteAllText(Path.Combine(feed, name), text);
            // Port 0 lets the server pick a free port; BaseUrl carries the chosen one and is what
            // TestGame.Start takes as its server.
            server = new StandInServer(0, feed);
            server.Start();
            return server.BaseUrl;
        }

        static string Daily(GameSession s)
        {
            string screen = s.Do("press MainMenu ButtonPlay", "press SelectMode ButtonDailyChallenge");
            Assert.Contains("challenge", screen);
            screen = s.Do(Ok);
            // Quick help shows only on some first games, so it is dismissed when present and the
            // gameplay screen is returned either way.
            return screen.Contains("[quick help box]") ? s.Do("press mbQuickHelp ButtonCancel") : screen;
        }

        /// <summary>Five taps on the credits title, OK, then the code typed into the keyboard.</summary>
        static string Code(GameSession s, string code)
        {
            // The first four taps open no message box; only the fifth asks for OK, which then
            // opens the keyboard the code is typed into.
            for (int i = 0; i < 4; i++) Assert.DoesNotContain("[message box]", s.Do("press Credits ButtonCode"));
            Assert.Contains("Press OK to enter code.", s.Do("press Credits ButtonCode"));
            Assert.Contains("[keyboard open]", s.Do(Ok));
            return s.Do("type " + code);
        }

        /// <summary>The grid of the board on a screen (the lines between the board's heading and its number buttons).</summary>
        static string Board(string screen) => Regex.Match(screen, @"board: .*\n((?:.|\n)*?)  numbers:").Groups[1].Value;

        /// <summary>From the win window: the next level, solved.</summary>
        static string Next(GameSession s)
        {
            // Leaves the win window for the next level, which Solve then plays through, so the
            // returned screen is that level's win screen.
            s.Do("press Gameplay ButtonWonNextLevel");
            return s.Solve();
        }

        [Fact]
        public void StartSchedulesTheWeeklyRemindersAndOnlyAReturningPlayerSeesTheUpdateMessageOnce()
        {
            string data = TestGame.NewDataFolder();
            GameSession s = TestGame.Start(data);
            string screen = s.Screen();
            // One notification line for each scheduled weekly reminder; three are expected after a
            // start.
            Assert.Equal(3, Regex.Matches(screen, @"in \d+d \d\d:\d\d ""New puzzles are waiting").Count);
            Assert.DoesNotContain("[message box]", screen);
            Globals.savegame.shownUpdateMessage = "c";   // a save from the version before
            // Quitting saves the changed field, so the next start on this folder sees a returning
            // player.
            s.Run("quit");

            screen = TestGame.Start(data).Screen();
            Assert.Contains("New in this version", screen);
            // Confirming the message and quitting records it as shown, so the third start opens no
            // message box.
            TestGame.Start(data).Do(Ok, "quit");

            Assert.DoesNotContain("[message box]", TestGame.Start(data).Screen());
        }

        [Theory]
        [InlineData("mini")]
        [InlineData("word")]
        [InlineData("killer")]
        [InlineData("daily")]
        public void PausingMidGameReopensThatGameOnTheNextStart(string mode)
        {
            string data = TestGame.NewDataFolder();
            GameSession s = TestGame.Start(data);
            // The daily mode goes through the menus; the other modes start directly by name.
            if (mode == "daily") Daily(s); else s.StartGame(mode);
            // Two solving taps make the board differ from a fresh one, so the comparison after the
            // restart means something.
            string board = Board(s.Do(s.SolveCommands().Take(2).ToArray()));
            // Only a pause precedes the next start here, so the pause alone must have kept the
            // game.
            s.Run("pause");

            string screen = TestGame.Start(data).Screen();

            Assert.Equal(board, Board(screen));
        }

        [Fact]
        public void AWonLevelShowsItsTimeAndStarsInTheLevelListAndItsShareInThePackPercent()
        {
            GameSession s = TestGame.Start();
            s.StartGame();
            s.Solve();
            string screen = s.Do("press Gameplay ButtonWonMainMenu", "press MainMenu ButtonPlay", "press SelectMode ButtonSeeAllPuzzles");
            // One win raises only the first pack's share to 1%, while the second pack stays at 0%.
            Assert.Contains("Pack1(A 1%)  Pack2(B 0%)", screen);

            // The won level shows a time and two stars, and the next level is still unplayed.
            Assert.Matches(@"0:#1 \d\d:\d\d \*\*  1:#2 --:-- --", s.Do("click Pack1", Ok));

            // The last free level, whose win moves play back to the first, keeps its own time and stars.
            s.Do("click 99");
            // Index 99 is listed as #100, as the assertion below expects.
            s.Solve();
            screen = s.Do("press Gameplay ButtonWonMainMenu", "press MainMenu ButtonPlay", "press SelectMode ButtonSeeAllPuzzles", "click Pack1");
            Assert.Matches(@"99:#100 \d\d:\d\d \*\*", screen);
        }

        [Fact]
        public void TheDailyChallengeIsAskedStartedResumedAndItsWinGivesExtraStarsTheStreakAndAReminder()
        {
            GameSession s = TestGame.Start();
            Assert.Contains("board: Sudoku9x9 Easiest daily challenge", Daily(s));
            string board = Board(s.Do(s.SolveCommands().Take(2).ToArray()));
            // Leaving through the game menu back to the main menu keeps the game, so reopening the
            // daily challenge asks to resume it.
            s.Do("press Gameplay ButtonMenu", "press Gameplay ButtonBackToMenu", "press MainMenu ButtonPlay");

            Assert.Contains("You have a puzzle in progress", s.Do("press SelectMode ButtonDailyChallenge"));
            // Confirming resumes the game with the two taps made before leaving.
            Assert.Equal(board, Board(s.Do(Ok)));
            string screen = s.Solve();

            Assert.Contains("textHeading: Daily challenge solved!", screen);
            Assert.Contains("*** puzzle won *** stars: 2 of 2", screen);
            // The score must equal the two stars shown plus the rewards of all obtained goals, so
            // nothing else was added to it.
            Assert.Equal(2 + Globals.goalBehavior.goals.Where(g => g.obtained).Sum(g => g.starReward), Globals.savegame.score);
            Assert.Contains("\"A new daily challenge is waiting for you.\"", screen);
            // One won daily challenge gives a streak of 1.
            Assert.Equal(1, Globals.dailyManager.GetStreak(true));
            Assert.Contains("goal [x] Solve a daily challenge", s.Do("press Gameplay ButtonGoals"));
        }

        [Fact]
        public void AWinMovesTheGoalsShowsTheBannerOfAGoalReachedAndTheGoalsScreenListsThem()
        {
            GameSession s = TestGame.Start();
            s.StartGame("mini");
            // The first mini win reaches the first goal, whose banner shows on the win screen.
            Assert.Contains("[goal banner] Solve a puzzle", s.Solve());

            string screen = s.Do("press Gameplay ButtonGoals");

            Assert.Equal(3, Globals.savegame.score);   // two stars and the first goal's reward
            Assert.Contains("goal [x] Solve a puzzle | Reward: 1 stars", screen);
            Assert.Contains("goal [ ] Solve 10 mini puzzles | Reward: 4 stars | 1 / 10", screen);
            Assert.Contains("goal [ ] Get two stars on 5 levels | Reward: 5 stars | 1 / 5", screen);
            // Each unreached goal shows its progress; the star goal counts the three stars of the
            // score.
            Assert.Contains("goal [ ] Collect 25 stars | Reward: 2 stars | 3 / 25", screen);
            Assert.Contains("textYourStars: Your stars: 3", screen);
        }

        [Fact]
        public void EverySettingIsSavedTheColourAndLanguageCycleAndAccountsNeedTheInternet()
        {
            string data = TestGame.NewDataFolder();
            GameSession s = TestGame.Start(data);
            string screen = s.Do("press MainMenu ButtonSettings");
            // Each toggle's name is kept with the opposite of its current state, which is what it
            // must show after one click and again after the restart.
            string[] toggles = Regex.Matches(screen, @"(toggle\w+)\[(on|off)\]").Select(m => m.Groups[1].Value + (m.Groups[2].Value == "on" ? "[off]" : "[on]")).ToArray();
            // The count is checked because a missing toggle would otherwise be skipped by the loop
            // without notice.
            Assert.Equal(9, toggles.Length);
            foreach (string t in toggles)
                if (s.Do("click " + t.Substring(0, t.IndexOf('['))).Contains("[message box]")) s.Do(Ok);   // wrong numbers ask first
            // Without a server the accounts button answers with a no-internet message box.
            Assert.Contains("No internet", s.Do("press Settings ButtonNorvitiaAccounts"));
            // After OK, PrevColor moves the colour scheme back one step, which the restart below
            // must show.
            s.Do(Ok, "press Settings ButtonPrevColor");
            Assert.Contains("Change the language?", s.Do("press Settings ButtonNextLanguage"));
            // Confirming switches the language; Escape then leaves settings before quitting.
            s.Do(Ok, "key Escape", "quit");

            screen = TestGame.Start(data).Do("press MainMenu ButtonSettings");

            // Every toggle still shows the flipped state after the restart, so all nine were
            // saved.
            Assert.All(toggles, t => Assert.Contains(t, screen));
            Assert.Contains("textLanguage: Norsk", screen);
            Assert.Contains("textColorScheme: Grå", screen);
        }

        [Fact]
        public void HelpOpensHowToPlayAndTheFirstKillerGameOffersQuickHelpScrolledToItsRulesWithTheirLinks()
        {
            GameSession s = TestGame.Start();
            s.Do("press MainMenu ButtonHelp");
            string page = s.Do("press HelpSelectMode ButtonHowToPlay");
            Assert.Contains("scrolled 0%, top: Classic and mini sudoku", page);
            // Ten text parts of the how-to-play page, each with a non-blank first character.
            Assert.Equal(10, Regex.Matches(page, @"text\w+(Part\d|Help): \S").Count);
            // Two escapes return to the main menu; the combo mode's killer type is then chosen
            // before starting.
            s.Do("key Escape", "key Escape", "press MainMenu ButtonPlay", "press SelectMode ButtonComboGameMode", "press SelectMode ButtonKiller");

            // The first killer game offers quick help with the killer rule text.
            Assert.Contains("add up to its sum", s.Do("press SelectMode ButtonStartGame"));
            Assert.Contains("top: Killer sudoku", s.Do("press mbQuickHelp ButtonConfirm"));
            Assert.Contains("[url opened] http://www.gamestudio.example/puzzlegame/killer-sudoku-rules.php", s.Do("press HelpGameplay ButtonKillerHelp"));
            Assert.Contains("[url opened] http://", s.Do("press HelpGameplay ButtonOnlineHelp"));
            // Leaving through the game menu keeps the killer game, so starting again asks whether
            // to resume.
            s.Do("key Escape", "press Gameplay ButtonMenu", "press Gameplay ButtonBackToMenu", "press MainMenu ButtonPlay", "press SelectMode ButtonStartGame");

            Assert.DoesNotContain("[quick help box]", s.Do(Ok));   // yes, resume: the second killer game
            Assert.Equal("Gameplay", s.Menu);
        }

        [Fact]
        public void CreditsShowTheVersionAndFiveTapsTakeTheLocalCodesButRefuseAMadeUpOne()
        {
            GameSession s = TestGame.Start();
            // The version appears in the label of the credits code button.
            Assert.Contains("ButtonCode(Sudoku Epic (v2.3.6))", s.Do("press MainMenu ButtonHelp", "press HelpSelectMode ButtonCredits"));

            // online is accepted without an invalid-code message.
            Assert.DoesNotContain("Invalid code.", Code(s, "online"));
            Assert.Contains("[goal banner] Solve 3 daily challenges in a row", Code(s, "dailyrow"));
            Assert.True(Globals.goalBehavior.GetGoal("COMPLETE 7 DAILY PUZZLES ROW").obtained);
            int score = Globals.savegame.score;
            // Entering the same code again must not pay the goal's reward a second time.
            Code(s, "dailyrow");
            Assert.Equal(score, Globals.savegame.score);   // a goal's reward is paid once
            Assert.Contains("[ad] IronSource validateIntegration", Code(s, "adtest"));
            Assert.Contains("[ad] ShowInterstitialIronsource(true)", Code(s, "adironsource"));
            Assert.Contains("[ad] ShowInterstitialAdmob(true)", Code(s, "adadmob"));
            Assert.Contains("[ad] ShowBannerAd(true, true)", Code(s, "adbanner"));
            // The rate code opens the rating message box at once.
            Assert.Contains("[message box]\n  " + Rate, Code(s, "rate"));
            s.Do("press the_messageBoxBehavior ButtonRateNo");
            // Answering no stops the rate prompt, which shows as rateShow false.
            Assert.False(Globals.savegame.rateShow);

            // A code the game does not know is refused and leaves rast unset.
            Assert.Contains("Invalid code.", Code(s, "letmein"));
            Assert.False(Globals.savegame.rast);
        }

        [Fact]
        public void ConnectOpensItsLinksAndLogsEachOnlyOnce()
        {
            // A store platform, so More games opens a store search address rather than a web page.
            GameSession s = TestGame.Start(platform: "android", server: Server());
            s.Do("press MainMenu ButtonMoreGames");

            // Website is pressed twice: the address opens both times while the analytics event
            // must be logged once.
            s.Do("press Connect ButtonMoreGames", "press Connect ButtonNewsletter", "press Connect ButtonFacebook",
                 "press Connect ButtonWebsite", "press Connect ButtonWebsite");

            Assert.Equal(new[] { "market://search?q=pub:\"Example Games\"", "http://www.gamestudio.example/newsletter/",
                                 "http://www.facebook.com/examplegames/", "http://www.gamestudio.example/", "http://www.gamestudio.example/" },
                         UnityEngine.EngineHost.OpenedUrls);
            // Each logged event becomes name:Parameter, so repeats can be counted.
            var events = Prime31.FlurryAnalytics.loggedEvents.Select(e => e.Key + ":" + e.Value["Parameter"]).ToList();
            Assert.Equal(1, events.Count(e => e == "Clicked Share:Website"));
            Assert.Equal(1, events.Count(e => e == "Visited Screen:Share"));
        }

        [Fact]
        public void UpgradeShowsThePriceDesktopOpensTheBuyPageAndTheStoreDeclinesAndRestoresNothing()
        {
            GameSession s = TestGame.Start();
            Assert.Contains("for $2.99.", s.Do("press MainMenu ButtonUpgrade"));
            // Run reports the button as hidden instead of pressing it, since on the default
            // platform the code button is not shown.
            Assert.StartsWith("hidden: Upgrade ButtonCode", s.Run("press Upgrade ButtonCode"));
            Assert.Contains("[url opened] http://www.norvitia.example/sudokuepic/?pc", s.Do("press Upgrade ButtonUpgrade"));

            // The stand-in server leaves a feed's unlock code out, so the code button stays hidden.
            s = TestGame.Start(platform: "android", server: Server(("android_feed.txt", "feed\n[options]\nshowrating=1;code=zzzq;codeMessage=Thanks!\n")));
            // wait 2 lets the feed be fetched before the upgrade screen opens, so showrating from
            // the feed is applied.
            s.Do("wait 2", "press MainMenu ButtonUpgrade");
            Assert.Equal(1, OnlineOptions.showrating);
            Assert.Contains("The purchase failed.", s.Do("press Upgrade ButtonUpgrade"));
            Assert.Contains("Restoring the purchase failed.", s.Do(Ok, "press Upgrade ButtonRestore"));
            Assert.StartsWith("hidden: Upgrade ButtonCode", s.Run("press Upgrade ButtonCode"));

            // Neither failure sets rast in the save.
            Assert.False(Globals.savegame.rast);
            // After OK and Escape the main menu with its upgrade button shows again.
            Assert.Contains("ButtonUpgrade", s.Do(Ok, "key Escape"));
        }

        [Fact]
        public void OnAStorePlatformTheSixthWinAsksToRateMaybeAsksAgainLaterAndRateOpensTheStoreOnce()
        {
            GameSession s = TestGame.Start(platform: "android", server: Server(("android_feed.txt", "feed\n[options]\nshowrating=1\n")));
            s.StartGame("mini");
            // With the counter at 4 the first win does not ask and the next one does.
            Globals.savegame.rateAskCount = 4;   // as after four wins
            Assert.DoesNotContain(Rate, s.Solve());
            Assert.Contains(Rate, Next(s));

            // Maybe leaves the prompt enabled, so with the counter set to 5 the next win asks
            // again.
            s.Do("press the_messageBoxBehavior ButtonRateMaybe");
            Globals.savegame.rateAskCount = 5;
            Assert.Contains(Rate, Next(s));
            // Yes opens the store's details page.
            Assert.Contains("[url opened] market://details?id=", s.Do("press the_messageBoxBehavior ButtonRateYes"));
            // Neither pause nor resume brings the prompt back.
            Assert.DoesNotContain(Rate, s.Do("pause", "resume"));

            // After Yes, even a count of 5 no longer asks on a win.
            Globals.savegame.rateAskCount = 5;
            Assert.DoesNotContain(Rate, Next(s));
        }

        #region Rules and edge cases

        [Fact]
        public void ADailyChallengeWonAgainTheSameDayGivesNoExtraStarsAndCountsNoDailyGoal()
        {
            GameSession s = TestGame.Start();
            Daily(s);
            s.Solve();
            // The score is read after the first win of the day, so the second win's change alone
            // is measured.
            int score = Globals.savegame.score;
            s.Do("press Gameplay ButtonWonMainMenu");

            Assert.Contains("solved today's challenge", s.Do("press MainMenu ButtonPlay", "press SelectMode ButtonDailyChallenge"));
            s.Do(Ok);
            s.Solve();

            Assert.Equal(score, Globals.savegame.score);
            // Progress 1 means only the first win counted toward the daily goal.
            Assert.Equal(1, Globals.goalBehavior.GetGoal("COMPLETE 10 DAILY PUZZLES").progress);
        }

        [Fact]
        public void TheLanguageQuestionIsAskedUntilAnsweredYesThenNotAgainEitherWay()
        {
            GameSession s = TestGame.Start();
            s.Do("press MainMenu ButtonSettings", "press Settings ButtonPrevLanguage");
            // PrevLanguage asks first, and Cancel keeps English.
            Assert.Contains("textLanguage: English", s.Do("press the_messageBoxBehavior ButtonCancel"));
            Assert.Contains("Change the language?", s.Do("press Settings ButtonNextLanguage"));

            Assert.Contains("textLanguage: Norsk", s.Do(Ok));
            // After one yes, later changes switch without asking in both directions, as Dansk and
            // then Norsk show.
            Assert.Contains("textLanguage: Dansk", s.Do("press Settings ButtonNextLanguage"));
            Assert.Contains("textLanguage: Norsk", s.Do("press Settings ButtonPrevLanguage"));
        }

        #endregion
    }
}
