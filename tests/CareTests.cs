/*
 * Runs tests that need several starts of the game: Starts points CARE_SAVE at a fresh temporary
 * folder and runs each start in turn through Domain.Run, so every Start boots the host on that
 * same folder and finds the files the earlier starts left. Values cross from one start to the next
 * through the save file, the server's files under the folder, and the CARE_GUID and CARE_COINS
 * environment variables. Each Start returns only once the game is loaded and has a guid. Until
 * then drives frames of 0.1 s with short real sleeps, so the real-time server can answer, and on
 * failure asserts with the whole screen text. Assertions look for substrings of GameHost.Screen().
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Saves, the server, options, the admin tools and the dialogs, each through the typed commands of
    /// the host. A test that needs several starts of the game runs each start in its own Domain, on a
    /// save folder that the starts share (passed in CARE_SAVE); the server keeps what it was sent in
    /// that folder too, as the host does.
    /// </summary>
    public class CareTests
    {
        /// <summary>
        /// This is the name of the environment variable, not the folder; SaveFolder reads it back,
        /// so every start of one Starts call resolves to the same folder.
        /// </summary>
        const string SAVE = "CARE_SAVE";

        /// <summary>Runs the starts one after the other on one new save folder.</summary>
        static void Starts(params Action[] starts)
        {
            // A new GUID in "N" form (32 hex digits, no dashes) gives each Starts call its own
            // folder, so no test sees another test's save or server files.
            string save = Path.Combine(Path.GetTempPath(), "care-test-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable(SAVE, save);
            try
            {
                // The starts run strictly in order, and each one sees the files the one before it
                // wrote; if one throws, the rest are skipped and the exception surfaces once the
                // folder is deleted.
                foreach (Action start in starts) Domain.Run(start);
            }
            finally
            {
                // The recursive delete removes the save and the server's files under it, and it
                // runs even when a start fails.
                Directory.Delete(save, true);
            }
        }

        /// <summary>
        /// Read on every use, so the value always names the folder of the Starts call now running.
        /// </summary>
        static string SaveFolder => Environment.GetEnvironmentVariable(SAVE);

        /// <summary>
        /// The game's save file; tests take snapshots of its raw text, compare them and edit them
        /// between starts.
        /// </summary>
        static string PdFile => Path.Combine(SaveFolder, "pd.dat");

        /// <summary>The game started by the host on the shared save folder; disposing it quits the game.</summary>
        sealed class Start : IDisposable
        {
            /// <summary>
            /// The host writes to TextWriter.Null, so its output is discarded.
            /// </summary>
            public readonly GameHost Host = new GameHost(TextWriter.Null);

            public Start()
            {
                // After the boot, the constructor blocks until the game is fully loaded and its
                // data carries a non-empty guid, so a test can read the guid as soon as it holds a
                // Start.
                Host.Boot(SaveFolder, 0);
                Until(() => Brain.FullyLoaded && !string.IsNullOrEmpty(DataPersister.instance._data.guid), "the game is loaded and registered");
            }

            /// <summary>
            /// Passes each typed command to the host in order, with no frames run between them
            /// beyond what a command itself does.
            /// </summary>
            public void Run(params string[] commands)
            {
                foreach (string c in commands) Host.Execute(c);
            }

            public void Dispose()
            {
                // This runs at the end of each start's using block, so the next start boots a new
                // host on the same folder; the server is stopped only if the host has one.
                EngineLoop.Quit();
                Host.Server?.Stop();
            }
        }

        /// <summary>Runs frames until done holds; the server answers in real time, so time passes too.</summary>
        static void Until(Func<bool> done, string what)
        {
            // At most 400 frames of 0.1 s, which is 40 s of game time, with at least 0.8 s of real
            // sleep in all (400 × 2 ms); done is checked before each frame and once more for the
            // assertion.
            for (int i = 0; i < 400 && !done(); i++)
            {
                EngineLoop.Run(0.1f);
                Thread.Sleep(2);
            }
            // On failure, the message names what was awaited and adds the full screen text.
            Assert.True(done(), what + "\n" + GameHost.Screen());
        }

        /// <summary>
        /// Passes once the text appears anywhere in the screen text, as a substring.
        /// </summary>
        static void UntilShown(string text) => Until(() => GameHost.Screen().Contains(text), "the screen shows " + text);

        /// <summary>A new player collects the server's welcome gift, so that its window is out of the way.</summary>
        static void CollectTheWelcomeGift(Start game)
        {
            // Waiting for the amount means the gift box is up before Collect is tapped.
            UntilShown("GiftBox(Clone)/Gifts/GiftItem(Clone)/Amount: 25,000");
            game.Run("wait 1", "tap GiftBox(Clone)/Collect");
            Until(() => !GameHost.Screen().Contains("GiftBox(Clone)"), "the gift box closes");
        }

        // --- the player's data is saved and loaded back; a changed save file is refused ---

        [Fact]
        public void SavesComeBackAtTheNextStartAndAChangedSaveIsRefused() => Starts(PlayAndQuit, StartAgain, StartWithAChangedSave);

        static void PlayAndQuit()
        {
            using var game = new Start();
            CollectTheWelcomeGift(game);
            // 125,000 is the 100,000 a new player starts with plus the 25,000 gift.
            UntilShown("TopBar(Clone)/slot-credit_balance-lobby/Credits/Text: 125,000");
            // The coins brought the save forward (Brain.SaveSoon) to a quarter second after the
            // server's next save is due, 60 s after the first; then it comes every 120 s.
            EngineLoop.Run(70 - Time.time);
            // By game time 70 the save that was brought forward has been written; this snapshot is
            // the file as it stands then.
            string saved = File.ReadAllText(PdFile);
            // Up to 175 s no further save is due, because the next one comes at 60 + 120 = 180 s,
            // so the file must be unchanged.
            EngineLoop.Run(175 - Time.time);
            Assert.Equal(saved, File.ReadAllText(PdFile));
            EngineLoop.Run(185 - Time.time);
            // Past 180 s the periodic save has run, and the file's text must differ.
            Assert.NotEqual(saved, File.ReadAllText(PdFile));
        }

        static void StartAgain()
        {
            using var game = new Start();
            // The credits come back from the pd.dat that the first start wrote.
            Assert.Contains("TopBar(Clone)/slot-credit_balance-lobby/Credits/Text: 125,000", GameHost.Screen());
            game.Run("wait 2");
            // Unlike StartWithTheOlderSave, whose local file is behind the server's copy, this
            // start must bring up no cloud-sync dialog.
            Assert.DoesNotContain("CloudSync", GameHost.Screen());
            // Each start runs in its own Domain, so the guid goes to the next start through the
            // environment.
            Environment.SetEnvironmentVariable("CARE_GUID", DataPersister.instance._data.guid);
            game.Run("quit");
            // The edit comes after quit, so no save the running game makes can overwrite it; it
            // rewrites each "numCoins" key with a plain number, e.g. "numCoins":125000.0 becomes
            // "numCoins":99999999.0, and leaves the rest of the file as it was.
            File.WriteAllText(PdFile, Regex.Replace(File.ReadAllText(PdFile), "\"numCoins\":[0-9.]+", "\"numCoins\":99999999.0"));
        }

        static void StartWithAChangedSave()
        {
            // refused: a new player, who gets the server's copy of the save
            using var game = new Start();
            game.Run("wait 1");
            // The player keeps the guid that the earlier starts registered.
            Assert.Equal(Environment.GetEnvironmentVariable("CARE_GUID"), DataPersister.instance._data.guid);
            // Neither a new player's 100,000 nor the edited 99,999,999 is shown, so the credits
            // come from neither the default nor the changed file.
            Assert.DoesNotContain("Credits/Text: 100,000", GameHost.Screen());
            Assert.DoesNotContain("99,999,999", GameHost.Screen());
        }

        [Fact]
        public void FreeSpinsLeftWhenTheGameQuitGoOnFreeAtTheNextStart() => Starts(WinFreeSpinsAndQuit, PlayTheKeptFreeSpins);

        static void WinFreeSpinsAndQuit()
        {
            using var game = new Start();
            CollectTheWelcomeGift(game);
            game.Run("tap ChinaSun");
            UntilShown("SpinButton/Text: SPIN!");
            Game.StopReelsAt(8, 8, 8, 0, 0); // three Gongs
            game.Run("key Space", "wait 8");
            // Free spins are still owed when the game quits; the next start must find them in the
            // save.
            Assert.True(SlotMachine.instance._model._numFreeSpins > 0);
            game.Run("quit");
        }

        static void PlayTheKeptFreeSpins()
        {
            using var game = new Start();
            game.Run("tap ChinaSun");
            UntilShown("SpinButton/Text: SPIN!");
            Assert.Contains("TopBar(Clone)/Machine/Bet/Text: 100", GameHost.Screen());
            double coins = DataPersister.instance._data.numCoins;
            game.Run("key Space", "wait 0.1");
            // 0.1 s into the spin, its type is already FreeSpin.
            Assert.Equal(SlotMachineModel.SpinType.FreeSpin, SlotMachine.instance._model._spinType);
            // The check is >= rather than ==, so a win already added by the free spin still
            // passes, while any charge for the spin fails.
            Assert.True(DataPersister.instance._data.numCoins >= coins, "the free spin is not paid for");
        }

        [Fact]
        public void KeptFreeSpinsPayWithThePickedMultipliersAtTheNextStart() => Starts(PickGoldAndQuit, PlayAKeptGoldSpin);

        static void InJadeGarden(Start game)
        {
            game.Run("tap JadeGarden", "wait 3", "tap TournamentBet(Clone)/Close", "wait 1");
            UntilShown("SpinButton/Text: SPIN!");
            SonicTuning.instance._firstWildStackChance = SonicTuning.instance._secondWildStackChance = 0; // no Koi wild
        }

        static void PickGoldAndQuit()
        {
            using var game = new Start();
            CollectTheWelcomeGift(game);
            Game.OpenTheLockedMachines();
            InJadeGarden(game);
            Game.StopReelsAt(15, 9, 10, 0, 12); // three Gongs
            // The three Gongs bring the option pick, where Gold is tapped; the next start checks
            // that Gold's multipliers survive the restart.
            game.Run("key Space", "wait 8", "tap Gold", "wait 6");
            Assert.True(SlotMachine.instance._model._numFreeSpins > 0);
            game.Run("quit");
        }

        static void PlayAKeptGoldSpin()
        {
            using var game = new Start();
            InJadeGarden(game);
            Game.StopReelsAt(Game.JADE_THREE_TENS);
            game.Run("key Space", "wait 1");
            Assert.Equal(SlotMachineModel.SpinType.FreeSpin, SlotMachine.instance._model._spinType);
            // Three Tens give at least one payline, so there is a result whose multiplier shows
            // the picked option was kept; 5 is the least that the test accepts from Gold.
            Assert.Contains(SlotMachine.instance._model._currentPaylineResults, r => r._multiplier >= 5);
        }

        // --- the device's guid, saves on the server, the cloud-sync and guid-conflict dialogs ---

        static string ServerSave(string guid) => Path.Combine(SaveFolder, "server", "saves", guid + ".txt");

        /// <summary>
        /// This is the credit box's text as shown, so comparisons are between formatted strings
        /// such as "125,000".
        /// </summary>
        static string Coins => CreditBalance.instanceTotalCredits._textBox.text;

        [Fact]
        public void ANewerSaveOnTheServerIsOfferedAndLoaded() => Starts(CollectAndQuit, SpinAndPause, StartWithTheOlderSave);

        static void CollectAndQuit()
        {
            using var game = new Start();
            CollectTheWelcomeGift(game);
            UntilShown("TopBar(Clone)/slot-credit_balance-lobby/Credits/Text: 125,000");
            game.Run("quit");
            // Keeps a copy of the save with 125,000 coins, which the third start puts back.
            File.Copy(PdFile, PdFile + ".old");
        }

        static void SpinAndPause()
        {
            using var game = new Start();
            game.Run("tap ChinaSun");
            UntilShown("SpinButton/Text: SPIN!");
            game.Run("key Space", "wait 6");
            // The level goes up as well, so the server's copy differs from the old file in its
            // level too; the third start expects level 2.
            Brain.instance._xp.IncrementLevel();
            game.Run("wait 3", "pause");
            PersistedData data = DataPersister.instance._data;
            // The version is matched with its trailing comma so that, for example,
            // "versionNumber":1, does not match a file holding "versionNumber":12,.
            Until(() => File.Exists(ServerSave(data.guid)) && File.ReadAllText(ServerSave(data.guid)).Contains("\"versionNumber\":" + data.versionNumber + ","), "the server has the save");
            // The coins are formatted with N0, as the credit box shows them, and passed to the
            // next start through the environment.
            Environment.SetEnvironmentVariable("CARE_COINS", ((double)data.numCoins).ToString("N0"));
        }

        static void StartWithTheOlderSave()
        {
            // The older file is put back before the boot, so the device's save is behind the
            // server's copy.
            File.Copy(PdFile + ".old", PdFile, true);
            using var game = new Start();
            string cloud = "Coins: " + Environment.GetEnvironmentVariable("CARE_COINS");
            UntilShown("CloudSync(Clone)/Cloud/Text: ");
            Assert.Contains("CloudSync(Clone)/Device/Text: Last Played: ", GameHost.Screen());
            // The device's side shows the older file's 125,000 coins, and the cloud side shows the
            // coins from the second start.
            Assert.Contains("Coins: 125,000", GameHost.Screen());
            Assert.Contains(cloud, GameHost.Screen());
            // Yes takes the server's copy, so the credits become the coins that the second start
            // saved.
            game.Run("tap CloudSync(Clone)/Yes");
            UntilShown("TopBar(Clone)/slot-credit_balance-lobby/Credits/Text: " + Environment.GetEnvironmentVariable("CARE_COINS"));
            Assert.DoesNotContain("CloudSync", GameHost.Screen());
            // the lobby is set up again for the loaded player, whose level the bar shows with no level-up,
            UntilShown("SideBar(Clone)/Panel/Title: ");
            Assert.Contains("TopBar(Clone)/slot-exp_manager-lobby/Xp/Level: 2", GameHost.Screen());
            Assert.False(ExpManager.instance.IsLevelingUp());
            // and the machine that level opens is unlocked in the lobby
            Assert.DoesNotContain("Unlock at Level 2", GameHost.Screen());
        }

        [Fact]
        public void TheGuidConflictDialogRegistersAgain() => Starts(PlayAndQuitQuickly, StartOnAServerThatForgotTheDevice);

        static void PlayAndQuitQuickly()
        {
            using var game = new Start();
            // No play is needed: this start only records the guid it registered, for the next
            // start to compare.
            Environment.SetEnvironmentVariable("CARE_GUID", DataPersister.instance._data.guid);
        }

        static void StartOnAServerThatForgotTheDevice()
        {
            // With the server's devices.json deleted, the server no longer knows the guid that the
            // save still holds.
            File.Delete(Path.Combine(SaveFolder, "server", "devices.json"));
            using var game = new Start();
            UntilShown("DeviceGuidConflict(Clone)/Title: Account conflict");
            // The credits are read before Retry, to show that registering again keeps the player's
            // coins.
            string coins = Coins;
            game.Run("wait 1", "tap DeviceGuidConflict(Clone)/Retry");
            Until(() => !GameHost.Screen().Contains("DeviceGuidConflict"), "the dialog closes");
            // Retry registers the device under a new guid.
            Assert.NotEqual(Environment.GetEnvironmentVariable("CARE_GUID"), DataPersister.instance._data.guid);
            Assert.Equal(coins, Coins);
        }

        // --- server time and tuning data; the no-internet dialog while the server is down ---

        [Fact]
        public void TheNoInternetDialogShowsWhileTheServerIsDown() => Starts(ServerGoesDownAndComesBack);

        static void ServerGoesDownAndComesBack()
        {
            using var game = new Start();
            Assert.True(ServerTimeManager.instance._hasServerTime);
            Assert.True(TuningDataManager.instance._tuningDataDownloaded);
            // the game has run for longer than the dialog's 30 s before the server goes
            game.Run("wait 31");
            // The port is kept so that a new server can come back on the address the game already
            // calls.
            int port = game.Host.Server.Port;
            game.Host.Server.Stop();
            // Pause and resume make the game fetch the server time again (PauseAndResume shows
            // resume doing so); with the server down, the fetch fails and the dialog appears.
            game.Run("pause", "resume");
            UntilShown("DownloadingAndError(Clone)/Title: Internet Connection Required");
            // At first the dialog has no buttons; they appear only after the further 30 s.
            Assert.DoesNotContain("DownloadingAndError(Clone)/All", GameHost.Screen());
            game.Run("wait 30");
            Assert.Contains("DownloadingAndError(Clone)/All/Two/B2: Retry", GameHost.Screen());
            game.Run("tap DownloadingAndError(Clone)/All/Two/B2", "wait 6");
            // Retry with the server still down leaves the dialog up and takes its buttons away
            // again.
            Assert.Contains("Internet Connection Required", GameHost.Screen());
            Assert.DoesNotContain("DownloadingAndError(Clone)/All", GameHost.Screen());
            // Serves the same data folder on the old port and keeps its files in the save folder's
            // server folder, where the host's own server kept them.
            var back = new ServerStandIn.GameServer(ServerStandIn.GameServer.DefaultDataFolder, port, Path.Combine(SaveFolder, "server"));
            back.Start();
            try
            {
                Until(() => !GameHost.Screen().Contains("Internet Connection Required"), "the dialog closes");
                Assert.True(ServerTimeManager.instance._hasServerTime);
            }
            finally
            {
                // Dispose stops only the host's server, so this one is stopped here.
                back.Stop();
            }
        }

        // --- tracking ---

        [Fact]
        public void TrackingEventsGoInBatchesAndMilestonesOnce() => Starts(SpinThrice);

        static void SpinThrice()
        {
            using var game = new Start();
            var server = game.Host.Server;
            game.Run("tap ChinaSun");
            UntilShown("SpinButton/Text: SPIN!");
            game.Run("key Space", "wait 6");
            // After one spin, the Spin1 milestone has not reached the server yet, because events
            // wait to be sent in a batch.
            Assert.DoesNotContain(server.TrackingEvents, e => e.Contains("\"sub6\":\"Spin1\""));
            game.Run("key Space", "wait 6", "key Space", "wait 6");
            // 35 more seconds of game time let the waiting batch go out.
            EngineLoop.Run(35);
            Until(() => server.TrackingEvents.Exists(e => e.Contains("\"sub6\":\"Spin1\"")), "the first spin's milestone arrives");
            // Three spins are made, yet the milestone is sent exactly once.
            Assert.Single(server.TrackingEvents, e => e.Contains("\"sub6\":\"Spin1\""));
        }

        // --- pause and resume ---

        [Fact]
        public void PauseSavesAndPostsAndResumeRefreshes() => Starts(PauseAndResume);

        static void PauseAndResume()
        {
            using var game = new Start();
            // By the time the start is loaded, local reminders have been scheduled.
            Assert.NotEmpty(Pushwoosh.Instance.localNotifications);
            var server = game.Host.Server;
            int events = server.TrackingEvents.Count;
            string saved = File.ReadAllText(PdFile);
            game.Run("pause");
            // Pause writes the save file at once.
            Assert.NotEqual(saved, File.ReadAllText(PdFile));
            // Pause drops the server time, so resume has to fetch it again.
            Assert.False(ServerTimeManager.instance._hasServerTime);
            PersistedData data = DataPersister.instance._data;
            // This is the same version check as in SpinAndPause, here for the save that pause
            // sent.
            Until(() => File.Exists(ServerSave(data.guid)) && File.ReadAllText(ServerSave(data.guid)).Contains("\"versionNumber\":" + data.versionNumber + ","), "the server has the save");
            Until(() => server.TrackingEvents.Count > events, "the waiting events are sent");
            game.Run("resume");
            Until(() => ServerTimeManager.instance._hasServerTime, "the server time is fetched again");
        }

        // --- the options screen ---

        [Fact]
        public void OptionsAreKeptAcrossStartsAndQuitReviewAndHelpAnswer() => Starts(TurnEverythingOff, FindItOffAndQuit);

        static void TurnEverythingOff()
        {
            using var game = new Start();
            CollectTheWelcomeGift(game);
            game.Run("tap Options");
            UntilShown("Options(Clone)/Music/On: Music: ON");
            // Music and Sound are each tapped once and turned off; the Notifications tap must also
            // turn that option off, which the next start checks.
            game.Run("wait 1", "tap Options(Clone)/Music", "tap Options(Clone)/Sound", "tap Options(Clone)/Notifications", "wait 1");
            Assert.Contains("Options(Clone)/Music/Off: Music: OFF", GameHost.Screen());
            Assert.Contains("Options(Clone)/Sound/Off: Sound: OFF", GameHost.Screen());
            game.Run("key Escape");
            Until(() => !GameHost.Screen().Contains("Options(Clone)"), "the options close");
            // without notifications, the game asks for them back
            UntilShown("DownloadingAndError(Clone)/All/Two/B1: Not Now");
            game.Run("wait 1", "tap DownloadingAndError(Clone)/All/Two/B1");
            Until(() => !GameHost.Screen().Contains("DownloadingAndError"), "the question is answered");
            // leaving the app with notifications off leaves no reminders
            game.Run("pause");
            Assert.Empty(Pushwoosh.Instance.localNotifications);
        }

        static void FindItOffAndQuit()
        {
            using var game = new Start();
            // The notifications setting is read from the persisted log, so its value comes from
            // the first start.
            Assert.False(PersistedDataLog.GetLog().notifications);
            Assert.Empty(Pushwoosh.Instance.localNotifications);
            game.Run("tap Options");
            UntilShown("Options(Clone)/Music/Off: Music: OFF");
            Assert.Contains("Options(Clone)/Sound/Off: Sound: OFF", GameHost.Screen());
            Assert.DoesNotContain("Music: ON", GameHost.Screen());
            game.Run("wait 1", "tap Options(Clone)/Help", "tap Options(Clone)/Review");
            Assert.Contains(Helpshift.HelpshiftSdk.getInstance().shown, f => f.Key.Contains("FAQ"));
            Assert.Contains(ConsoleLog.instance._logs, l => l.Contains("review page"));
            game.Run("tap Options(Clone)/Quit");
            UntilShown("GenericDialog(Clone)/Title: Quit?");
            game.Run("wait 1", "tap GenericDialog(Clone)/No");
            Until(() => !GameHost.Screen().Contains("GenericDialog"), "the question is answered");
            // No leaves the game running.
            Assert.False(EngineLoop.QuitRequested);
            game.Run("tap Options(Clone)/Quit");
            UntilShown("GenericDialog(Clone)/Yes/Text: Quit");
            game.Run("wait 1", "tap GenericDialog(Clone)/Yes");
            // The quit request is set on the Yes tap itself, with no further frames run.
            Assert.True(EngineLoop.QuitRequested);
        }

        [Fact]
        public void TheSupportBadgeHidesWithNoRepliesToCount() => Starts(NoReplies);

        static void NoReplies()
        {
            using var game = new Start();
            CollectTheWelcomeGift(game);
            // With no support replies, neither the top bar nor the options show a badge.
            Assert.DoesNotContain("TopBar(Clone)/Badge", GameHost.Screen());
            game.Run("tap Options");
            UntilShown("Options(Clone)/Version");
            Assert.DoesNotContain("Options(Clone)/Badge", GameHost.Screen());
        }

        // --- the admin tools ---

        const string DEBUG_PAGE = "Options(Clone)/Debug/DebugButtons(Clone)/DebugPage(Clone)/";

        [Fact]
        public void TheAdminPanelShowsOnlyForAnAdminAndItsButtonsWork() => Starts(AdminPanel);

        static void AdminPanel()
        {
            using var game = new Start();
            CollectTheWelcomeGift(game);
            game.Run("tap Options");
            UntilShown("Options(Clone)/Version");
            Assert.DoesNotContain("DebugButtons", GameHost.Screen());
            game.Run("wait 1", "key Escape");
            Until(() => !GameHost.Screen().Contains("Options(Clone)"), "the options close");

            // Set only after the first look at the options, which must not show the debug buttons
            // to a player who is not an admin.
            DataPersister.IsAdmin = true;
            game.Run("tap Options");
            UntilShown(DEBUG_PAGE + "Left/Level: +1/Text: Level: +1");
            // Level +1 takes the new player from level 1 to 2.
            game.Run("wait 1", "tap Level: +1");
            UntilShown("TopBar(Clone)/slot-exp_manager-lobby/Xp/Level: 2");
            game.Run("tap DebugButtons(Clone)/Next");
            UntilShown(DEBUG_PAGE + "Right/Save Game Manager/Text: Save Game");
            // the debug UI logs each sound that plays
            int played = 0;
            // Counts log lines that begin with <Play>; the handler stays attached for the rest of
            // this start.
            Application.logMessageReceived += (message, stack, type) => { if (message.StartsWith("<Play>")) played++; };
            game.Run("tap Show Debug UI", "wait 1", "tap Options(Clone)/Sound", "tap Options(Clone)/Sound", "wait 1");
            Assert.Contains("DebugUI(Clone)/Title: DEBUG: SOUNDS IN THE LOG", GameHost.Screen());
            // Sound is tapped twice, off and then back on, and exactly one played sound must be
            // logged.
            Assert.Equal(1, played);
            game.Run("tap Save Game Manager");
            UntilShown("SaveGame(Clone)/Guid: GUID: " + DataPersister.instance._data.guid);
            game.Run("tap SaveGame(Clone)/Save");
            UntilShown("SaveGame(Clone)/Slots/SaveGameNode(Clone)/Slot: Slot 0");
            Assert.Contains("SaveGameNode(Clone)/Level: Level: 2", GameHost.Screen());
            // Saving to slot 0 writes a copy of pd.dat under Saves/0 in the save folder.
            Assert.True(File.Exists(Path.Combine(SaveFolder, "Saves", "0", "pd.dat")));
            game.Run("tap SaveGame(Clone)/Close", "wait 1");
            Assert.DoesNotContain("SaveGame(Clone)", GameHost.Screen());
        }

        [Fact]
        public void TheFinalBoardPanelShowsTheLastSpinAndFoldsAndFades() => Starts(FinalBoard);

        static void FinalBoard()
        {
            using var game = new Start();
            CollectTheWelcomeGift(game);
            game.Run("tap ChinaSun");
            UntilShown("SpinButton/Text: SPIN!");
            game.Run("wait 1", "key Space", "wait 8");
            DataPersister.IsAdmin = true;
            game.Run("tap Options");
            UntilShown(DEBUG_PAGE);
            // Pages forward at most ten times, until the Final Board button is on screen.
            for (int i = 0; i < 10 && !GameHost.Screen().Contains("Final Board"); i++)
            {
                game.Run("tap DebugButtons(Clone)/Next", "wait 0.5");
            }
            game.Run("tap Debug Final Board", "wait 1");
            UntilShown("FinalBoardDebug(Clone)/Content/FinalBoardReel(Clone)/FinalBoardSymbol(Clone): ");
            game.Run("tap FinalBoardDebug(Clone)/Transparent", "tap FinalBoardDebug(Clone)/Expand");
            Assert.DoesNotContain("FinalBoardDebug(Clone)/Content", GameHost.Screen());
            // Transparent leaves the panel at an alpha of 0.7, and Expand folds its content away.
            Assert.Equal(0.7f, UnityEngine.Object.FindObjectOfType<FinalBoardDebug>()._canvasGroup.alpha);
        }

        [Fact]
        public void TheMenuOpensTheSidebarItsPagesTheOptionsAndTheWayBack() => Starts(Sidebar);

        static void Sidebar()
        {
            using var game = new Start();
            CollectTheWelcomeGift(game);
            game.Run("tap UiManager(Clone)/Menu", "wait 2");
            UntilShown("GlobalSidebar(Clone)/Menu/Settings/Text: SETTINGS");
            // The Back button shows only inside a machine, so it is absent in the lobby.
            Assert.DoesNotContain("GlobalSidebar(Clone)/Back", GameHost.Screen());
            game.Run("tap GlobalSidebar(Clone)/AdminTab", "wait 1");
            // the admin page shows its debug buttons to an admin only
            Assert.DoesNotContain("GlobalSidebar(Clone)/Admin/", GameHost.Screen());
            // The admin tab replaces the menu page.
            Assert.DoesNotContain("GlobalSidebar(Clone)/Menu/", GameHost.Screen());
            game.Run("tap GlobalSidebar(Clone)/MenuTab", "tap GlobalSidebar(Clone)/Menu/Settings", "wait 2");
            UntilShown("Options(Clone)/Version");
            Assert.DoesNotContain("GlobalSidebar(Clone)", GameHost.Screen());

            game.Run("key Escape", "wait 1", "tap ChinaSun", "wait 3", "tap UiManager(Clone)/Menu", "wait 2");
            UntilShown("GlobalSidebar(Clone)/Back/Text: LOBBY");
            game.Run("tap GlobalSidebar(Clone)/Back", "wait 3");
            Assert.Null(GameObject.Find("SlotMachine(Clone)"));
        }

        [Fact]
        public void FacebookConnectFromTheOptionsAndTheBonusEndsCancelled() => Starts(Facebook);

        static void Facebook()
        {
            using var game = new Start();
            CollectTheWelcomeGift(game);
            string log = string.Empty;
            // Collects every log message, so the test can check what the Facebook calls logged.
            Application.logMessageReceived += (message, stack, type) => log += message + "\n";
            game.Run("tap Options");
            UntilShown("Options(Clone)/Facebook/Text: CONNECT TO FACEBOOK");
            game.Run("wait 1", "tap Options(Clone)/Facebook", "wait 1");
            Assert.DoesNotContain("Options(Clone)", GameHost.Screen());
            Assert.Contains("SocialNetworkFacebook.Login from options", log);
            // The log-in is cancelled, so the player stays logged out.
            Assert.Contains("SocialNetworkFacebook: log-in cancelled", log);

            // while the hourly bonus counts down, its button takes turns with a connect button
            UntilShown("BottomBar(Clone)/Bonus/Facebook/Text: CONNECT");
            game.Run("tap BottomBar(Clone)/Bonus/Facebook");
            Assert.Contains("SocialNetworkFacebook.Login from bottom bar", log);
            // The bottom bar's connect button also starts a log-in, which leaves the player logged
            // out as well.
            Assert.False(SocialNetworkFacebook._loggedIn);
        }

        [Fact]
        public void TheConsoleAnswersOnLoopbackWithTheLog() => Starts(StartTheConsole);

        static void StartTheConsole()
        {
            using var game = new Start();
            CollectTheWelcomeGift(game);
            DataPersister.IsAdmin = true;
            game.Run("tap Options");
            UntilShown(DEBUG_PAGE + "Left/Cudlr/Text: Cudlr");
            game.Run("wait 1", "tap Cudlr");
            // Waits for both the server's Enabled flag and its start message in the console log.
            Until(() => CUDLR.Server.Enabled && ConsoleLog.instance._logs.Exists(l => l.Contains("CUDLR: Started!")), "the console starts");
            using var http = new System.Net.Http.HttpClient();
            string url = "http://127.0.0.1:" + CUDLR.Server.Port + "/console/";
            // A real HTTP request to the loopback console, whose answer carries the boot log with
            // its FULLY LOADED line.
            Assert.Contains("FULLY LOADED", Get(http, url + "out"));
        }

        /// <summary>A request to the console, answered while the game runs its frames.</summary>
        static string Get(System.Net.Http.HttpClient http, string url)
        {
            // The request is not waited on directly; Until polls it while the game runs frames,
            // and the console answers during those frames.
            var answer = http.GetStringAsync(url);
            Until(() => answer.IsCompleted, "the console answers " + url);
            // By now Result does not block; a failed request throws its error wrapped in an
            // AggregateException.
            return answer.Result;
        }

        // --- Back ---

        [Fact]
        public void BackClosesTheTopWindowOrGoesToTheLobby() => Starts(GoBack);

        static void GoBack()
        {
            using var game = new Start();
            CollectTheWelcomeGift(game);
            game.Run("tap Options");
            UntilShown("Options(Clone)/Version");
            game.Run("wait 1", "key Escape");
            Until(() => !GameHost.Screen().Contains("Options(Clone)"), "the options close");
            game.Run("tap ChinaSun");
            UntilShown("SpinButton/Text: SPIN!");
            game.Run("wait 1", "key Escape");
            Until(() => !GameHost.Screen().Contains("SpinButton"), "back in the lobby");
            // the lobby may pop up windows (promos): each Back closes the top one
            game.Run("wait 3");
            // Closes at most five windows, and stops once no full-screen window is open.
            for (int i = 0; i < 5 && UiManager.instance._currentFullScreenWindow != null; i++)
            {
                // The cast makes the null check below use UnityEngine.Object's equality, which is
                // true once Back has destroyed the window.
                var top = (UnityEngine.Object)UiManager.instance._currentFullScreenWindow;
                game.Run("wait 1", "key Escape");
                // The message is built before the wait, while the window still has its name.
                Until(() => top == null, "Back closes " + top.name);
                game.Run("wait 1");
            }
            // With no window left, Back in the lobby asks whether to quit.
            game.Run("key Escape");
            UntilShown("GenericDialog(Clone)/Title: Quit?");
            game.Run("wait 1", "key Escape");
            Until(() => !GameHost.Screen().Contains("GenericDialog"), "the question closes");
            // A second Back closes the question without quitting.
            Assert.False(EngineLoop.QuitRequested);
        }
    }
}
