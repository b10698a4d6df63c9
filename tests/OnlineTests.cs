/*
 * Exercises accounts, feed options, promotions, the error log and save codes against a
 * StandInServer in the same process, so tests can check both the game's screen and the server's
 * stores such as Accounts, AccountStore, ErrorLogs and UploadedSaves. Server writes the given feed
 * files into a new folder, starts the server on it and returns the base URL passed to
 * TestGame.Start; Dispose stops it and deletes that folder after each test. Helpers replay the
 * command sequences for opening accounts, registering and logging in, and several tests reuse a
 * data folder across starts to act as relaunches of one device.
 */
using System;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// What talks to the online services (accounts, feed, promotions, error log, save codes) and the cloud
    /// change notice, through the host against the stand-in server started in this process on a free port.
    /// </summary>
    [Collection("Game")]
    public class OnlineTests : IDisposable
    {
        /// <summary>
        /// Set by Server; null in tests that run without one, which Dispose checks.
        /// </summary>
        private StandInServer server;
        private string feed;

        public void Dispose()
        {
            server?.Stop();
            if (feed != null) Directory.Delete(feed, true);
        }

        /// <summary>Starts the server on a free loopback port, serving the given feed files (name, text).</summary>
        private string Server(params (string name, string text)[] files)
        {
            feed = TestGame.NewDataFolder();
            foreach (var (name, text) in files) File.WriteAllText(Path.Combine(feed, name), text);
            // Port 0 lets the server pick a free loopback port, which BaseUrl then reports.
            server = new StandInServer(0, feed);
            server.Start();
            return server.BaseUrl;
        }

        private static string OpenAccounts(GameSession session) =>
            session.Do("press MainMenu ButtonSettings", "press Settings ButtonNorvitiaAccounts");

        /// <summary>
        /// Registering asks only for an e-mail; tests read the password back from userPwd
        /// afterwards.
        /// </summary>
        private static string Register(GameSession session, string email)
        {
            OpenAccounts(session);
            return session.Do("click inputRegisterEmail", "type " + email, "press NorvitiaAccountsBehavior ButtonRegister",
                              "press the_messageBoxBehavior ButtonConfirm");
        }

        /// <summary>
        /// Each field is clicked before typing, so the text goes into that field.
        /// </summary>
        private static string LogIn(GameSession session, string email, string pwd) =>
            session.Do("click inputLoginEmail", "type " + email, "click inputLoginPassword", "type " + pwd,
                       "press NorvitiaAccountsBehavior ButtonSubmitLogin");

        [Fact]
        public void ASaveMadeOnOneFolderArrivesOnAnotherAfterLogInAndSyncsBackAndAWrongPasswordIsRefused()
        {
            string url = Server();
            string data1 = TestGame.NewDataFolder();
            GameSession first = TestGame.Start(data1, server: url);
            // Line returns the whole trimmed colour scheme line, compared later to see which save
            // was loaded.
            string scheme = Line(first.Do("press MainMenu ButtonSettings", "press Settings ButtonNextColor"), "textColorScheme");
            first.Do("key Escape");
            Assert.Contains("Your account is ready", Register(first, "ann@example.com"));
            // ForceSave uploads at once; SaveNumber 1 shows that one save reached the server.
            first.Do("press the_messageBoxBehavior ButtonConfirm", "press NorvitiaAccountsBehavior ButtonForceSave");
            Assert.Equal(1, server.Accounts.Single().SaveNumber);
            string pwd = Globals.norvitiaAccountsBehavior.userPwd;
            first.Run("quit");

            GameSession second = TestGame.Start(server: url);
            OpenAccounts(second);
            second.Do("press NorvitiaAccountsBehavior ButtonAlreadyHaveAccount");
            // A password with one extra character is refused.
            Assert.Contains("Wrong e-mail address or password.", LogIn(second, "ann@example.com", pwd + "x"));
            second.Do("press the_messageBoxBehavior ButtonConfirm");
            Assert.Contains("Signed in as ann@example.com", LogIn(second, "ann@example.com", pwd));
            // After sign-in the first folder's colour scheme has come down to this folder.
            Assert.Contains(scheme, second.Do("key Escape"));
            // Signing in adds this folder as a second device of the account.
            Assert.Equal(2, server.Accounts.Single().Devices.Count);
            // A second colour change makes this save newer than the first folder's.
            string newer = Line(second.Do("press Settings ButtonNextColor"), "textColorScheme");
            second.Do("press Settings ButtonNorvitiaAccounts", "press NorvitiaAccountsBehavior ButtonForceSave");
            second.Run("quit");

            // The first folder's older save is refused; it fetches the newer one in the background at the start.
            GameSession again = TestGame.Start(data1, server: url);
            // The newer colour scheme is already shown on the first folder's settings screen.
            Assert.Contains(newer, again.Do("press MainMenu ButtonSettings"));

            // Offline, the sync stays quiet at the start; the accounts screen says there is no internet.
            GameSession offline = TestGame.Start(data1);
            // Without a server the account is still known locally, and the server still keeps its
            // save.
            Assert.True(Globals.norvitiaAccountsBehavior.hasAccount);
            Assert.NotNull(server.Accounts.Single().Save);
            Assert.DoesNotContain("[message box]", offline.Screen());
            Assert.Contains("No internet connection.", OpenAccounts(offline));
            // The no-internet box leaves the menu on Settings.
            Assert.Equal("Settings", offline.Menu);
        }

        [Fact]
        public void AccountMistakesAreAnsweredWithoutAnAccount()
        {
            GameSession session = TestGame.Start(server: Server());
            OpenAccounts(session);
            // An address without @ is refused.
            string screen = session.Do("click inputRegisterEmail", "type ann.example.com", "press NorvitiaAccountsBehavior ButtonRegister");
            Assert.Contains("That e-mail address is not valid.", screen);
            session.Do("press the_messageBoxBehavior ButtonConfirm", "press NorvitiaAccountsBehavior ButtonAlreadyHaveAccount");
            // A three-character password fails the length rule.
            Assert.Contains("at least 5 characters", LogIn(session, "ann@example.com", "abc"));
            session.Do("press the_messageBoxBehavior ButtonConfirm");
            Assert.Contains("No account has this e-mail address.", LogIn(session, "ann@example.com", "abcdef"));
            // None of the mistakes created an account on the server.
            Assert.Equal(0, server.AccountStore.Count);
        }

        [Fact]
        public void ResetRemoveRetrieveAndDeleteAreAnswered()
        {
            string url = Server(), data = TestGame.NewDataFolder();
            GameSession session = TestGame.Start(data, server: url);
            // A win first, so there is progress to reset.
            session.StartGame();
            session.Solve();
            session.Do("press Gameplay ButtonWonMainMenu");
            Register(session, "ann@example.com");
            string pwd = Globals.norvitiaAccountsBehavior.userPwd;
            session.Do("press the_messageBoxBehavior ButtonConfirm", "press NorvitiaAccountsBehavior ButtonForceSave");
            Assert.NotNull(server.Accounts.Single().Save);

            session.Do("press NorvitiaAccountsBehavior ButtonResetProgress");
            Assert.Contains("Your progress is reset.", session.Do("press NorvitiaAccountsBehavior ButtonConfirmChoiceYes"));
            // Reset clears the save on the server as well as the goals locally.
            Assert.Null(server.Accounts.Single().Save);
            Assert.DoesNotContain(Globals.goalBehavior.goals, g => g.obtained);
            // The pack is back at 0% after the reset.
            Assert.Contains("Pack1(A 0%)", session.Do("press the_messageBoxBehavior ButtonConfirm", "key Escape", "key Escape",
                                                      "press MainMenu ButtonPlay", "press SelectMode ButtonSeeAllPuzzles"));
            session.Run("quit");

            // Restarting on the same folder keeps the account signed in.
            session = TestGame.Start(data, server: url);
            Assert.True(Globals.norvitiaAccountsBehavior.hasAccount);
            Assert.NotNull(server.Accounts.Single().Save);
            OpenAccounts(session);
            // Remove drops only this device, while the account and its save stay.
            session.Do("press NorvitiaAccountsBehavior ButtonDeleteAccount",
                       "press NorvitiaAccountsBehavior ButtonDeleteAccount_Remove");
            Assert.Contains("This device is removed", session.Do("press the_messageBoxBehavior ButtonConfirm"));
            // Confirming the second box returns to the main menu.
            session.Do("press the_messageBoxBehavior ButtonConfirm");
            Assert.Equal("Main", session.Menu);
            Assert.Empty(server.Accounts.Single().Devices);

            // A new folder signing in gets the reset progress, which the restarted device uploaded.
            session = TestGame.Start(server: url);
            OpenAccounts(session);
            session.Do("press NorvitiaAccountsBehavior ButtonAlreadyHaveAccount", "press NorvitiaAccountsBehavior ButtonRetrievePwd",
                       "click inputRetrievePwdEmail", "type bob@example.com");
            Assert.Contains("No account has this e-mail address.", session.Do("press NorvitiaAccountsBehavior ButtonSubmitRetrievePwd"));
            session.Do("press the_messageBoxBehavior ButtonConfirm", "type ann@example.com");
            Assert.Contains("Your password is sent", session.Do("press NorvitiaAccountsBehavior ButtonSubmitRetrievePwd"));

            session.Do("press the_messageBoxBehavior ButtonConfirm");
            // The downloaded save is the reset one, so no puzzles are completed.
            LogIn(session, "ann@example.com", pwd);
            Assert.Equal(0, Globals.savegame.numPuzzlesCompleted);
            // Delete, unlike Remove, ends the account on the server.
            session.Do("press NorvitiaAccountsBehavior ButtonDeleteAccount", "press NorvitiaAccountsBehavior ButtonDeleteAccount_Delete");
            Assert.Contains("Your account is deleted.", session.Do("press the_messageBoxBehavior ButtonConfirm"));
            Assert.Empty(server.Accounts);
        }

        [Fact]
        public void FeedOptionsAreAppliedAndSavedAndTheUpdateMessageShownOnce()
        {
            // The feed's options are separated by semicolons: a help link and an update check
            // value.
            string url = Server(("desktop_feed.txt", "feed\n[options]\nurlOnlineHelp=http://help.example/feed;updatecheck=45\n"));
            string data = TestGame.NewDataFolder();
            GameSession session = TestGame.Start(data, server: url);
            // wait 2 gives the feed fetch time to finish before the screen is read.
            Assert.Contains("A new version is out.", session.Do("wait 2"));
            session.Run("quit");

            // Started without a server, so the help link must come from the saved options and the
            // update message must not repeat.
            GameSession again = TestGame.Start(data);
            Assert.DoesNotContain("A new version", again.Screen());
            string screen = again.Do("press MainMenu ButtonHelp", "press HelpSelectMode ButtonHowToPlay", "press HelpGameplay ButtonOnlineHelp");
            Assert.Contains("[url opened] http://help.example/feed", screen);
        }

        [Fact]
        public void AForcedUpdateAsksToUpgradeAndQuits()
        {
            // With forceUpdateVersion in the fetched feed, the game refuses to continue.
            GameSession session = TestGame.Start(server: Server(("desktop_feed.txt", "feed\n[options]\nforceUpdateVersion=44;updatecheck=45;\n")));
            Assert.Contains("This version is too old.", session.Do("wait 2"));

            // Confirming the message quits the game.
            session.Do("press the_messageBoxBehavior ButtonConfirm");

            Assert.True(session.HasQuit);
        }

        [Fact]
        public void APromotionAndItsBannerAreShownAndClickedOnce()
        {
            // Another language's image lines ("no=", whose name holds "en") leave the English ones as they are.
            string url = Server(("macappstore_feed.txt", "feed\n[interstitial]\nspring\nhttp://games.example/spring\n" +
                                 "https://cdn.example/spring.png\nTry our spring puzzles!\nno=https://cdn.example/green.png\nProv varens oppgaver!\n" +
                                 "[banner]\nsummer\nhttp://games.example/summer\nhttps://cdn.example/summer.png\nno=https://cdn.example/green.png\n"),
                                ("spring.png", "not an image"), ("summer.png", "not an image"));
            // A returning player: the feed's promotions are looked at from its sixth check, after 12 puzzles.
            string data = TestGame.NewDataFolder();
            // A first start creates the save, so its counters can be set before the real run.
            TestGame.Start(data, "mac");
            Globals.savegame.numPuzzlesCompleted = 13;
            PlayerPrefs.SetInt(NorvitiaNetwork.KEY_ADSCHECKUSAGE, 5);
            // Both the save and PlayerPrefs are written, so the next start reads them from disk.
            Globals.saveManager.Save();
            PlayerPrefs.Save();

            GameSession session = TestGame.Start(data, "mac", url);
            // The interstitial promotion shows its English text.
            Assert.Contains("LabelMessage: Try our spring puzzles!", session.Do("wait 2"));
            Assert.Contains("[url opened] http://games.example/spring", session.Do("press norvitiaInterstitial ButtonInterstitialYes"));
            session.StartGame("mini");
            // The banner promotion shows on the win screen.
            Assert.Contains("[promotion banner]", session.Solve());
            Assert.Contains("[url opened] http://games.example/summer", session.Do("press norvitiaBanner ButtonNorvitiaBannerAd"));
            session.Run("quit");

            // Each promotion is shown only once, so the third start shows neither.
            GameSession again = TestGame.Start(data, "mac", url);
            Assert.DoesNotContain("[promotion]", again.Do("wait 2"));
            Assert.False(Globals.adminBehavior.norvitiaBanner.IsReady);
        }

        [Fact]
        public void ErrorsArePostedAtMostFiveDistinct()
        {
            GameSession session = TestGame.Start(server: Server());
            // Seven logs with e1 repeated: the repeat is not posted again, and distinct errors
            // beyond five are dropped.
            foreach (string error in new[] { "e1", "e2", "e1", "e3", "e4", "e5", "e6" })
                Debug.LogError(error);
            session.Settle(1f);   // until the posts are answered

            // Ordinal order puts the upper-case "First -> e1" before e2 to e5, so the check does
            // not depend on the order in which posts arrived.
            var posted = server.ErrorLogs.Select(f => f["Error"]).OrderBy(e => e, StringComparer.Ordinal);
            Assert.Equal(new[] { "First -> e1", "e2", "e3", "e4", "e5" }, posted);
        }

        [Fact]
        public void ACloudChangeShowsThePopupAfterTheSilentFirstSync()
        {
            // Without a server; cloud changes are simulated by the cloud command.
            GameSession session = TestGame.Start(platform: "ios");
            // The first cloud change is the silent first sync and shows no popup.
            Assert.DoesNotContain("[popup]", session.Do("cloud"));
            Assert.Contains("[popup] Progress synced from the cloud", session.Do("cloud"));
        }

        [Fact]
        public void ASaveUploadedByCodeDownloadsAgainOnAnotherFolder()
        {
            string url = Server();
            string[] code = { "press MainMenu ButtonHelp", "press HelpSelectMode ButtonCredits" };
            // Five taps on the credits code button and then OK open the code keyboard; the code
            // itself is appended at each use.
            code = code.Concat(Enumerable.Repeat("press Credits ButtonCode", 5)).Append("press the_messageBoxBehavior ButtonConfirm").ToArray();
            GameSession first = TestGame.Start(server: url);
            string scheme = Line(first.Do("press MainMenu ButtonSettings", "press Settings ButtonNextColor"), "textColorScheme");
            first.Do("key Escape");
            // save followed by a key uploads the save, which the server stores under ab1.
            Assert.Contains("Success!", first.Do(code.Append("type saveab1").ToArray()));
            Assert.True(server.UploadedSaves.ContainsKey("ab1"));

            string data = TestGame.NewDataFolder();
            GameSession second = TestGame.Start(data, server: url);
            // load with the same key replaces the save and quits the game.
            second.Do(code.Append("type loadab1").ToArray());
            Assert.True(second.HasQuit);

            // The next start on that folder shows the first session's colour scheme.
            Assert.Contains(scheme, TestGame.Start(data).Do("press MainMenu ButtonSettings"));
        }

        /// <summary>
        /// Returns the first line starting with name followed by a colon, trimmed; First throws if
        /// no such line exists.
        /// </summary>
        private static string Line(string screen, string name) =>
            screen.Split('\n').First(l => l.TrimStart().StartsWith(name + ":")).Trim();
    }
}
