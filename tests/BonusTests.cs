using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The bonus games, the mini-game selector, the option pick screen and the tournaments, played through
    /// the host's typed commands.</summary>
    public class BonusTests
    {
        /// <summary>A new player in a machine, the tuning's forced first win played; in Jade Garden no Koi turns a reel
        /// wild: the reel it locks makes the admin's forced win skip the next spin.</summary>
        static Game AfterTheFirstWin(string machine)
        {
            var game = Game.InMachine(machine);
            if (machine == "JadeGarden") SonicTuning.instance._firstWildStackChance = SonicTuning.instance._secondWildStackChance = 0;
            game.PlayTheFirstWin();
            return game;
        }

        /// <summary>The admin panel's forced win on the next spin, as its buttons set it; a forced bonus or scatter
        /// that finds no board in its tries is forced again. The reels stop where given, so the board holds just
        /// the Pearls or Gongs the test needs (with both, the bonus plays and free spins come together).</summary>
        static void SpinForced(Game game, ForcedWinType win, string shows, params int[] stops)
        {
            Action undoStops = Game.StopReelsAt(stops);
            for (int i = 0; i < 5 && !game.Screen.Contains(shows); i++)
            {
                SlotMachine.instance._model._nextSpinForcedWinOverride = new ForcedWinOverride { _toWin = win };
                game.Run("key Space", "wait 8");
                if (!game.Screen.Contains(shows))
                {
                    game.CloseWinWindows();
                }
            }
            undoStops();
            Assert.Contains(shows, game.Screen);
        }

        /// <summary>The number a text of the screen shows, found by the end of its path.</summary>
        static double Number(Game game, string path)
        {
            Match m = Regex.Match(game.Screen, Regex.Escape(path) + ": ([0-9,]+)");
            Assert.True(m.Success, path + " is not on the screen");
            return double.Parse(m.Groups[1].Value, NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
        }

        static double Coins => DataPersister.instance._data.numCoins;

        [Fact]
        public void TheSelectorStartsTheClueChestsWhichPayTheirPrize() => Domain.Run(TheSelectorStartsTheClueChestsWhichPayTheirPrizeBody);

        static void TheSelectorStartsTheClueChestsWhichPayTheirPrizeBody()
        {
            using var game = AfterTheFirstWin("JadeGarden");
            SpinForced(game, ForcedWinType.Bonus, "MiniGameSelector(Clone)/Panel/Title: BONUS! CHOOSE A GAME", 5, 7, 6, 0, 12);
            double before = Coins;

            game.Run("tap Clue", "wait 1");
            Assert.DoesNotContain("MiniGameSelector(Clone)/Panel", game.Screen);
            Assert.Contains("Pick chests", game.Screen);
            for (int i = 1; i <= 25 && Number(game, "MiniGameTopBar(Clone)/Coins/Text") == 0; i++)
            {
                game.Run("tap Pick" + i, "wait 0.3");
            }
            double won = Number(game, "MiniGameTopBar(Clone)/Coins/Text");
            Assert.True(won > 0);
            Assert.Contains("ClueChestPrize(Clone)", game.Screen);

            for (int i = 0; i < 12 && game.Screen.Contains("ClueBonusGame"); i++)
            {
                game.Run("wait 5");
            }
            Assert.DoesNotContain("ClueBonusGame", game.Screen);
            Assert.Equal(before + won, Coins);
            Assert.Contains("SlotMachine(Clone)/SlotMachineUi(Clone)/slot-credit_balance-slotmachine/Credits/Text: " + Coins.ToString("N0"), game.Screen);
            // the spin's win, which the winner bonus, mastery stars and big-win check read, holds the game's prize
            Assert.Equal(won, SlotMachine.instance._bonusGameWinnings);
        }

        [Fact]
        public void TheRunnerChasePaysItsTotal() => Domain.Run(TheRunnerChasePaysItsTotalBody);

        static void TheRunnerChasePaysItsTotalBody()
        {
            using var game = AfterTheFirstWin("JadeGarden");
            // Eggman is hit in every round, and there are as many multipliers as rounds.
            SonicTuning.instance._multipliers = new[] { 1, 2, 3 };
            foreach (SonicTuning.BonusGameRound round in SonicTuning.instance._rounds) round._eggmanHitChance = 1;
            SpinForced(game, ForcedWinType.Bonus, "MiniGameSelector(Clone)/Panel/Title: BONUS! CHOOSE A GAME", 5, 7, 6, 0, 12);
            double before = Coins;

            var exceptions = new System.Collections.Generic.List<string>();
            Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Exception) exceptions.Add(text); };
            // An item tapped while the board is still dealt is taken once the board is in place.
            game.Run("tap Runner", "wait 2", "tap PickItem(Clone)", "wait 2");
            Assert.Contains("RunnerBonusGame(Clone)/Ui/Multiplier: 1x", game.Screen);
            // A second tap on the item the runner is already jumping at changes nothing.
            game.Run("tap PickItem(Clone)", "tap PickItem(Clone)", "wait 1.5");
            Assert.Matches("Current Board/(Coins|Animal|Attack|SpeedBoost)\\(Clone\\)/Label", game.Screen);
            for (int i = 0; i < 60 && !game.Screen.Contains("RunnerBonusGame(Clone)/Ui/Advance/Label"); i++)
            {
                game.Run("tap PickItem(Clone)", "wait 1");
            }
            Assert.Contains("RunnerBonusGame(Clone)/Ui/Multiplier: 3x", game.Screen);
            game.Run("tap RunnerBonusGame(Clone)/Ui/Advance", "wait 1");
            double total = Number(game, "RunnerBonusGame(Clone)/Ui/Total/Text");
            Assert.True(total > 0);

            for (int i = 0; i < 12 && game.Screen.Contains("RunnerBonusGame"); i++)
            {
                game.Run("wait 5");
            }
            Assert.DoesNotContain("RunnerBonusGame", game.Screen);
            Assert.Equal(before + total, Coins);
            Assert.Empty(exceptions);
        }

        [Fact]
        public void TheOptionPickStartsTheFreeSpinsWithThePickedMultipliers() => Domain.Run(TheOptionPickStartsTheFreeSpinsWithThePickedMultipliersBody);

        static void TheOptionPickStartsTheFreeSpinsWithThePickedMultipliersBody()
        {
            using var game = AfterTheFirstWin("JadeGarden");
            SpinForced(game, ForcedWinType.Scatter, "OptionPickScreen(Clone)/Title: FREE SPINS! PICK YOUR MULTIPLIERS", 15, 9, 10, 0, 12);

            game.Run("tap Ruby", "wait 6");
            Assert.DoesNotContain("OptionPickScreen", game.Screen);
            string option;
            Assert.True(Brain.instance.GetGenericKeyValueCollection().TryGetValue(PersistedDataChangeInfoCustomFreeSpinsMultiplier.BETWEEN_SPINS_OPTION_KEY, out option));
            Assert.Equal("x3x5x8", option);
            Assert.True(SlotMachine.instance._model._isFreeSpinningOrWonFreeSpins);
        }

        /// <summary>The Clue chests picked from the bonus selector, if it shows, and played to their end.</summary>
        static void PlayTheClueBonus(Game game)
        {
            game.Run("tap Clue", "wait 1");
            for (int i = 1; i <= 25 && game.Screen.Contains("ClueBonusGame") && Number(game, "MiniGameTopBar(Clone)/Coins/Text") == 0; i++) game.Run("tap Pick" + i, "wait 0.3");
            for (int i = 0; i < 12 && game.Screen.Contains("ClueBonusGame"); i++) game.Run("wait 5");
        }

        [Fact]
        public void ABonusGameInFreeSpinsIsCountedOnceOnTheCredits() => Domain.Run(ABonusGameInFreeSpinsIsCountedOnceOnTheCreditsBody);

        static void ABonusGameInFreeSpinsIsCountedOnceOnTheCreditsBody()
        {
            using var game = AfterTheFirstWin("JadeGarden");
            SpinForced(game, ForcedWinType.Scatter, "OptionPickScreen(Clone)/Title: FREE SPINS! PICK YOUR MULTIPLIERS", 15, 9, 10, 0, 12);
            game.Run("tap Ruby", "wait 6");
            SpinForced(game, ForcedWinType.Bonus, "MiniGameSelector(Clone)/Panel/Title: BONUS! CHOOSE A GAME", 5, 7, 6, 0, 12);
            PlayTheClueBonus(game);
            // The bonus win joins the free spins' total, which the credits take when the free spins end
            // (the rest stop on three Tens).
            Action undoStops = Game.StopReelsAt(Game.JADE_THREE_TENS);
            for (int i = 0; i < 40 && (game.Screen.Contains("ClueBonusGame") || SlotMachine.instance._model._isFreeSpinningOrWonFreeSpins); i++)
            {
                game.Run("key Space", "wait 5");
                game.CloseWinWindows();
                // A further bonus that a free spin's Pearls bring is played as well.
                PlayTheClueBonus(game);
            }
            undoStops();
            // The paid spin that ends them can bring the server's jackpot, which this machine pays as a bonus game.
            game.Run("wait 5");
            PlayTheClueBonus(game);
            for (int i = 0; i < 60 && SlotMachine.instance.IsCountingUp(); i++) game.Run("wait 0.5");
            Assert.False(SlotMachine.instance._model._isFreeSpinningOrWonFreeSpins);
            Assert.Equal(Coins, Number(game, "SlotMachine(Clone)/SlotMachineUi(Clone)/slot-credit_balance-slotmachine/Credits/Text"));
        }

        [Fact]
        public void TheLightsWheelSetsWhatEachStarPaysInTheFreeSpins() => Domain.Run(TheLightsWheelSetsWhatEachStarPaysInTheFreeSpinsBody);

        static void TheLightsWheelSetsWhatEachStarPaysInTheFreeSpinsBody()
        {
            using var game = AfterTheFirstWin("CityLights");
            SpinForced(game, ForcedWinType.Scatter, "LightsWheelSelection(Clone)/ClickThrough/Label: TAP TO GO ON");
            double before = Coins;

            game.Run("tap ClickThrough", "wait 1");
            Assert.Contains("LightsWheelSelection(Clone)/Main/Wheel/P8/LightsPrizeHigh(Clone)/Amount: ", game.Screen);
            for (int i = 0; i < 40 && !game.Screen.Contains("LightsWheelSelection(Clone)/Main/EndExplanation/Text"); i++)
            {
                game.Run("wait 1");
            }
            double total = Number(game, "LightsWheelSelection(Clone)/Main/Center/Total");
            Assert.Equal(total, SlotMachine.instance._model.GetCustomMechanics<CustomFreeSpinSymbolReward>()._coinRewardForSymbol);

            game.Run("wait 60");
            Assert.DoesNotContain("LightsWheelSelection", game.Screen);
            Assert.True(Coins > before);
        }

        [Fact]
        public void ATournamentShowsInTheLobbyTakesAntesAndPoints_AndPaysItsPrizeAtItsEnd() => Domain.Run(ATournamentShowsInTheLobbyTakesAntesAndPoints_AndPaysItsPrizeAtItsEndBody);

        /// <summary>The server's own data for this test: its tuning, and a tournament on the lights machine whose
        /// end the test sets (its other players: Ann far ahead, Ben with 5 points).</summary>
        static string TournamentData(DateTime end)
        {
            string folder = Path.Combine(Path.GetTempPath(), "game-test-data-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "standings"));
            File.Copy(Path.Combine(ServerStandIn.GameServer.DefaultDataFolder, "tuning.json"), Path.Combine(folder, "tuning.json"));
            File.WriteAllText(Path.Combine(folder, "standings", "sprint.json"), "[{\"name\": \"Ann\", \"score\": 1000000}, {\"name\": \"Ben\", \"score\": 5}]");
            SetTournamentEnd(folder, end);
            return folder;
        }

        static void SetTournamentEnd(string folder, DateTime end)
        {
            File.WriteAllText(Path.Combine(folder, "tournaments.json"), "[{\"key\": \"sprint\", \"displayName\": \"Sprint\", \"themes\": [\"CityLights\"], \"startTime\": \"2020-01-01T00:00:00Z\", \"endTime\": \""
                + end.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture) + "\", \"prizes\": [5000, 300, 100], \"minBetAmount\": 100, \"betAnte\": 0.1, \"pointRatio\": 1, \"lockLevel\": 1}]");
        }

        static void ATournamentShowsInTheLobbyTakesAntesAndPoints_AndPaysItsPrizeAtItsEndBody()
        {
            string data = TournamentData(new DateTime(2100, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            ServerStandIn.GameServer.DefaultDataFolder = data;
            using var game = new Game(2);
            Assert.Contains("SideBar(Clone)/Panel/Title: Sprint", game.Screen);
            Assert.Contains("SideBar(Clone)/Panel/Rows/TournamentRow(Clone): 2nd  Ben  5", game.Screen);

            game.Run("tap CityLights", "wait 3");
            Assert.Contains("TournamentBet(Clone)/MinBet: Bet 110 or more to play for the prizes.", game.Screen);
            game.Run("tap TournamentBet(Clone)/Close", "wait 1");
            Assert.Contains("Tournament/Panel/Rank: 3rd", game.Screen);
            Assert.Contains("TopBar(Clone)/Machine/Bet/Text: 110", game.Screen);
            double before = Coins;

            // the first spin is the tuning's forced win: 110 paid (bet and ante), and points for the win
            game.Run("key Space", "wait 6");
            double won = SlotMachine.instance._model._currentSpinResultSummary._totalPayout;
            Assert.True(won > 5);
            Assert.Equal(before - 110 + won, Coins);
            Assert.Contains("Tournament/Panel/Points: " + won.ToString("N0"), game.Screen);
            Assert.Contains("Tournament/Panel/Rank: 2nd", game.Screen);
            game.CloseWinWindows();

            // wins are not multiplied by the ante: three Tens pay 10 on the bet of 100
            Action undoStops = Game.StopReelsAt(Game.THREE_TENS);
            before = Coins;
            game.Run("key Space", "wait 6");
            undoStops();
            Assert.Equal(before - 110 + 10, Coins);

            // back while in the prizes: the tournament isn't over; Play stays, Lobby leaves
            game.Run("key Escape", "wait 2");
            Assert.Contains("TournamentIsntOver(Clone)/Rank: 2nd", game.Screen);
            Assert.Contains("TournamentIsntOver(Clone)/Coins: <sprite=0>300", game.Screen);
            game.Run("tap TournamentIsntOver(Clone)/Play", "wait 2");
            Assert.DoesNotContain("TournamentIsntOver", game.Screen);
            Assert.Equal(UiState.SlotMachine, UiManager.instance._state);
            game.Run("key Escape", "wait 2", "tap TournamentIsntOver(Clone)/Lobby", "wait 3");
            Assert.Null(GameObject.Find("SlotMachine(Clone)"));
            for (int i = 0; i < 5 && UiManager.instance._state != UiState.Lobby; i++)
            {
                game.Run("key Escape", "wait 1");
            }
            game.Run("tap CityLights", "wait 3", "tap TournamentBet(Clone)/Close", "wait 1");

            // the tournament ends; the server's prizes come with the player's gifts, shown after a spin
            SetTournamentEnd(data, DateTime.UtcNow.AddSeconds(-1));
            game.Run("wait 300");
            SpinForced(game, ForcedWinType.NoWin, "TournamentResults(Clone)");
            Assert.Contains("TournamentResults(Clone)/Rank: 2nd", game.Screen);
            Assert.Contains("TournamentResults(Clone)/Prize: 300", game.Screen);
            before = Coins;
            game.Run("tap TournamentResults(Clone)/Close", "wait 2");
            Assert.Equal(before + 300, Coins);
            Directory.Delete(data, true);
        }

        [Fact]
        public void ALightsTournamentEndSlidesItsResultsInAndPaysThePrizeOnce() => Domain.Run(ALightsTournamentEndSlidesItsResultsInAndPaysThePrizeOnceBody);

        static void ALightsTournamentEndSlidesItsResultsInAndPaysThePrizeOnceBody()
        {
            string data = TournamentData(new DateTime(2100, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            ServerStandIn.GameServer.DefaultDataFolder = data;
            using var game = new Game(2, "Lights");
            game.Run("tap CityLights", "wait 3", "tap TournamentBet(Clone)/Close", "wait 1");
            Action undoStops = Game.StopReelsAt(Game.THREE_TENS);
            game.Run("key Space", "wait 6");
            Assert.Contains("Tournament/Panel/Rank: 2nd", game.Screen);

            // the tournament ends; after a spin its results slide in over the machine, pay and slide out
            SetTournamentEnd(data, DateTime.UtcNow.AddSeconds(-1));
            game.Run("wait 300", "key Space");
            game.Until("TournamentResultsSlideout(Clone)/Panel/Rank: 2nd");
            Assert.Contains("TournamentResultsSlideout(Clone)/Panel/Prize: 300", game.Screen);
            double before = Coins;
            game.Run("wait 6");
            Assert.DoesNotContain("TournamentResultsSlideout", game.Screen);
            Assert.Equal(before + 300, Coins);
            // neither the next spin nor the lobby shows or pays them again
            game.Run("key Space", "wait 8", "key Escape", "wait 3");
            undoStops();
            Assert.DoesNotContain("TournamentResultsSlideout", game.Screen);
            Assert.Equal(before + 300 - 110 + 10, Coins);
            Directory.Delete(data, true);
        }
    }
}
