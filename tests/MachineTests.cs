using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The slot machine's jobs, played through the host's typed commands.</summary>
    public class MachineTests
    {
        /// <summary>A new player in the built-in machine, the welcome gift collected.</summary>
        static Game InMachine(Action beforeEntering = null)
        {
            var game = new Game();
            beforeEntering?.Invoke();
            game.Run("tap GiftBox(Clone)/Collect", "wait 1", "tap ChinaSun", "wait 3");
            Assert.Equal("ChinaSun", SlotMachine.instance._themeId);
            return game;
        }

        static SlotMachineModel Model => SlotMachine.instance._model;

        static double Coins => DataPersister.instance._data.numCoins;

        static void UseServerReelStops() => PredefinedReelIndexController._enableIndexes = true;

        /// <summary>Back, as often as windows over the lobby or the machine take.</summary>
        static void ToLobby(Game game)
        {
            for (int i = 0; i < 5 && UiManager.instance._state != UiState.Lobby; i++)
            {
                game.Run("key Escape", "wait 1");
            }
            Assert.Equal(UiState.Lobby, UiManager.instance._state);
        }

        [Fact]
        public void SpinTakesTheBetStopsOnTheRulesBoardAndPaysTheWin() => Domain.Run(SpinBody);

        static void SpinBody()
        {
            using var game = InMachine();
            // Three Tens on the middle line: a win that has counted up when it is read.
            Game.StopReelsAt(Game.THREE_TENS);
            double before = Coins;
            game.Run("key Space", "wait 0.5");
            Assert.Equal(SlotMachine.State.Spinning, SlotMachine.instance._state);
            Assert.Contains("SlotMachine(Clone)/SlotMachineUi(Clone)/slot-credit_balance-slotmachine/Credits/Text: " + (before - 100).ToString("N0"), game.Screen);

            game.Run("wait 8");
            // The tuning data forces a new player's first spin to win.
            Assert.Equal("Forced: Win", Model._currentSpinResultSummary._forcedResult);
            double win = Model._currentSpinResultSummary._totalPayout;
            Assert.True(win > 0);
            Assert.Equal(before - 100 + win, Coins);
            Assert.Contains("SlotMachine(Clone)/SlotMachineUi(Clone)/slot-credit_balance-slotmachine/Credits/Text: " + (before - 100 + win).ToString("N0"), game.Screen);
            Assert.Contains("TopBar(Clone)/Machine/Win/Text: " + win.ToString("N0"), game.Screen);
            Assert.Matches(@"SlotMachineUi\(Clone\)/(XPaysY: \d x \w+ pays|YouWonX: \d+ paylines wins)", game.Screen);
            // the pile of coins (SpewManager's CoinPileController) bursts with its sound
            Assert.Equal(1, Game.Played("coin-burst"));
            for (int reel = 0; reel < 5; reel++)
            {
                ReelSymbol[] shown = ReelManagerView.instance.GetSymbols(reel);
                for (int row = 0; row < 3; row++)
                {
                    Assert.Equal(Model._symbolCollectionManagerModel._finalBoard[reel][row]._symbolValue, shown[row]._SymbolValue);
                }
            }
        }

        [Fact]
        public void SpinWithTooFewCoinsOpensTheOutOfCoinsPath() => Domain.Run(OutOfCoinsBody);

        static void OutOfCoinsBody()
        {
            using var game = InMachine();
            Brain.instance._credits.AddCredits(50 - Coins, true);
            game.Run("key Space", "wait 2");
            Assert.Equal(50, Coins);
            Assert.Equal(SlotMachine.State.Idle, SlotMachine.instance._state);
            Assert.Contains("YouWonX: You're out of coins. Get more now!", game.Screen);
            Assert.Contains("CoinStore(Clone)/", game.Screen);
        }

        [Fact]
        public void BetDownUpAndMaxBetWithItsConfirmDialog() => Domain.Run(BetsBody);

        static void BetsBody()
        {
            using var game = InMachine();
            game.Run("tap BetPlus", "tap BetPlus");
            Assert.Contains("TopBar(Clone)/Machine/Bet/Text: 500", game.Screen);
            game.Run("tap BetMinus");
            Assert.Contains("TopBar(Clone)/Machine/Bet/Text: 200", game.Screen);
            // the cycle goes up a bet, and from the top bet back to the first
            game.Run("tap BetCycle");
            Assert.Contains("TopBar(Clone)/Machine/Bet/Text: 500", game.Screen);
            game.Run("tap BetCycle");
            Assert.Contains("TopBar(Clone)/Machine/Bet/Text: 100", game.Screen);
            game.Run("tap BetPlus");

            game.Run("tap MaxBet", "wait 1");
            Assert.Contains("ConfirmMaxBet(Clone)/Body: Confirm Max Bet", game.Screen);
            game.Run("tap ConfirmMaxBet(Clone)/Cancel", "wait 1");
            Assert.DoesNotContain("ConfirmMaxBet(Clone)", game.Screen);
            Assert.Contains("TopBar(Clone)/Machine/Bet/Text: 200", game.Screen);

            game.Run("tap MaxBet", "wait 1", "tap ConfirmMaxBet(Clone)/Ok", "wait 1");
            Assert.Contains("TopBar(Clone)/Machine/Bet/Text: 500", game.Screen);
            Assert.Equal(500, (double)Model._lastBetAmount);
            Assert.Equal(SlotMachine.State.Spinning, SlotMachine.instance._state);
        }

        [Fact]
        public void HoldingSpinAutospinsUntilPushedAndASecondPressStopsTheReels() => Domain.Run(AutospinBody);

        static void AutospinBody()
        {
            using var game = InMachine(UseServerReelStops);
            game.Run("key Space", "wait 0.3", "key Space", "wait 0.8");
            Assert.True(SlotMachine.instance._didQuickStop);
            Assert.NotEqual(SlotMachine.State.Spinning, SlotMachine.instance._state);

            game.Run("wait 6", "hold SpinButton 1.2");
            Assert.True(SlotMachine.instance._isAutoSpinning);
            Assert.Contains("SpinButton/AutoSpin: Push to Stop", game.Screen);
            game.Run("wait 6");
            Assert.True(Model._numSpins >= 3);

            game.Run("hold SpinButton 0.1", "wait 6");
            Assert.False(SlotMachine.instance._isAutoSpinning);
            Assert.Contains("SpinButton/AutoSpin: Hold for Auto Spin", game.Screen);
            int spins = Model._numSpins;
            game.Run("wait 5");
            Assert.Equal(spins, Model._numSpins);
        }

        [Fact]
        public void ExperienceLevelsUpAndOpensAHigherBet() => Domain.Run(LevelUpBody);

        static void LevelUpBody()
        {
            using var game = InMachine();
            // small wins only: free spins would hold the level-up until they end
            Game.StopReelsAt(Game.THREE_TENS);
            game.Run("tap BetPlus", "tap BetPlus", "tap BetPlus");
            Assert.Contains("TopBar(Clone)/Machine/Bet/Text: 500", game.Screen);

            // Level 1's top bet spins into level 2, which offers the server's mystery gift and Jade Garden.
            Model._xp.AddExperienceRaw(950, false);
            game.SpinAndSettle();
            game.Run("tap MysteryGift(Clone)/Collect", "wait 1", "tap NewGameUnlocked(Clone)/Cancel", "wait 1");
            // Experience a bet short of level 3 (2,500): the spin that reaches it opens the next bet at once.
            Model._xp.AddExperienceRaw(2000 - Model._xp._expAmount, false);
            game.SpinAndSettle();
            Assert.Contains("SlotMachine(Clone)/SlotMachineUi(Clone)/slot-exp_manager-slotmachine/Xp/Level: 3", game.Screen);
            game.Run("tap BetPlus");
            Assert.Contains("TopBar(Clone)/Machine/Bet/Text: 1,000", game.Screen);
        }

        [Fact]
        public void CityLightsTopBetTakesATenthOfItAsAnte() => Domain.Run(TopBetAnteBody);

        static void TopBetAnteBody()
        {
            using var game = new Game();
            game.Run("tap GiftBox(Clone)/Collect", "wait 1");
            // level 25 opens the top bet, 100,000
            for (int level = 1; level < 25; level++) Brain.instance._xp.IncrementLevel();
            game.Run("tap CityLights", "wait 3", "tap TournamentBet(Clone)/Close", "wait 1", "tap MaxBet", "wait 1");
            double before = Coins;
            game.Run("tap ConfirmMaxBet(Clone)/Ok", "wait 8");
            Assert.Contains("TopBar(Clone)/Machine/Bet/Text: 110,000", game.Screen);
            Assert.Equal(before - 110000 + Model._currentSpinResultSummary._totalPayout, Coins);
        }

        [Fact]
        public void LevelTwoUnlocksJadeGardenWithItsScreen() => Domain.Run(UnlockBody);

        static void UnlockBody()
        {
            using var game = new Game();
            Assert.Contains("Grid/JadeGarden/Root/Tag(Clone): Unlock at Level 2", game.Screen);
            Assert.Contains("Grid/CityLights/Root/Hot(Clone): HOT", game.Screen);
            game.Run("tap GiftBox(Clone)/Collect", "wait 1", "tap JadeGarden", "wait 3");
            Assert.Null(GameObject.Find("SlotMachine(Clone)"));

            game.Run("tap ChinaSun", "wait 3");
            Model._xp.AddExperienceRaw(950, false);
            // Three Tens: a small win that brings no window of its own.
            Game.StopReelsAt(Game.THREE_TENS);
            // the level-up first offers the server's mystery gift
            game.Run("key Space");
            for (int i = 0; i < 15 && !game.Screen.Contains("MysteryGift(Clone)/Prize"); i++) game.Run("wait 1");
            game.Run("wait 1", "tap MysteryGift(Clone)/Collect");
            for (int i = 0; i < 10 && !game.Screen.Contains("NewGameUnlocked(Clone)"); i++) game.Run("wait 1");
            Assert.Contains("NewGameUnlocked(Clone)/Text: Jade Garden", game.Screen);
            game.Run("tap NewGameUnlocked(Clone)/Cancel", "wait 1");
            Assert.DoesNotContain("NewGameUnlocked", game.Screen);
            game.SpinAndSettle();
            Assert.Equal(UiState.SlotMachine, UiManager.instance._state);

            ToLobby(game);
            Assert.DoesNotContain("Grid/JadeGarden/Root/Tag(Clone)", game.Screen);
            game.Run("tap JadeGarden", "wait 3");
            Assert.Equal("JadeGarden", SlotMachine.instance._themeId);
        }

        [Fact]
        public void TheStartKeyUnlocksWillowBridgeAndTooFewKeysOpenNothing() => Domain.Run(KeyUnlockBody);

        static void KeyUnlockBody()
        {
            using var game = new Game();
            Assert.Contains("Grid/WillowBridge/Root/Tag(Clone): UNLOCK NOW", game.Screen);
            game.Run("tap GiftBox(Clone)/Collect", "wait 1");
            KeyManager keys = Brain.instance._keyManager;

            // without the key the window says so and offers no unlock
            keys.ResetKeys();
            UILobby.instance.ResetTags();
            game.Run("tap WillowBridge", "wait 1");
            Assert.Contains("KeyManager/Window/Message: This machine needs 1 key. You have 0.", game.Screen);
            Assert.DoesNotContain("KeyManager/Window/Unlock", game.Screen);
            game.Run("tap KeyManager/Window/Close", "wait 1");
            Assert.DoesNotContain("KeyManager/Window", game.Screen);
            Assert.Null(GameObject.Find("SlotMachine(Clone)"));

            // with it, Unlock spends it and the machine opens; the next machine costs two
            keys.AddKeys(1, true);
            UILobby.instance.ResetTags();
            game.Run("tap WillowBridge", "wait 1");
            Assert.Contains("KeyManager/Window/Message: Unlock this machine for 1 key?", game.Screen);
            game.Run("tap KeyManager/Window/Unlock", "wait 3");
            Assert.Equal("WillowBridge", SlotMachine.instance._themeId);
            Assert.Equal(0, keys._keys);
            Assert.Equal(2, keys.NextMachineUnlockKeyCost("any"));
            Assert.True(DataPersister.instance._data.IsMachineUnlocked("WillowBridge"));
        }

        [Fact]
        public void BigMegaAndEpicWinsByTheWinToBetRatio() => Domain.Run(BigWinBody);

        static void BigWinBody()
        {
            using var game = InMachine(UseServerReelStops);
            // Reel stops that win 11.65, 29.05 and 79.5 times the bet.
            PredefinedReelIndexController.LoadIndexesFromString("1,22,30,19,17\n0,20,29,3,17\n1,20,30,26,9");
            foreach (string message in new[] { "BIG WIN", "MEGA WIN", "EPIC WIN" })
            {
                game.Run("key Space", "wait 5");
                Assert.Contains("BigWinText(Clone)/BigWinSkin(Clone)/Message: " + message, game.Screen);
                game.Run("tap BigWinText(Clone)");
                Assert.Contains("BigWinSkin(Clone)/Amount: " + Model._currentSpinResultSummary._totalPayout.ToString("N0"), game.Screen);
                game.Run("tap BigWinText(Clone)", "wait 1");
                Assert.DoesNotContain("BigWinSkin(Clone)", game.Screen);
                // The winner bonus, mastery stars and rate-us windows that a big win brings.
                game.CloseWinWindows();
            }

            // Wins of 1,165 and 7,950 earned the machine's first two mastery stars (1,000 and 5,000).
            Assert.Contains("SlotMachineUi(Clone)/MasteryStars/S2: *", game.Screen);
            Assert.DoesNotContain("SlotMachineUi(Clone)/MasteryStars/S3", game.Screen);
            game.Run("key Escape", "wait 2");
            Assert.Contains("Grid/ChinaSun/Root/MasteryStarsCard(Clone)/S2: *", game.Screen);
            // A theme whose stars nothing has shown yet earns its first star with its first record win.
            Assert.True(MasteryStarsModel.CheckForMasteryStars(1165, "NewTheme"));
            // The epic win's banner has gone after its few seconds.
            game.Run("wait 4");
            Assert.DoesNotContain("WinNotifications(Clone)/Banner", game.Screen);
        }

        [Fact]
        public void ScattersStartFreeSpinsThatRetriggerAndEndInASummary() => Domain.Run(FreeSpinsBody);

        static void FreeSpinsBody()
        {
            using var game = InMachine(UseServerReelStops);
            // The server's fifth reel stops show three scatters.
            for (int i = 0; i < 4; i++)
            {
                game.Run("key Space", "wait 8");
            }
            game.Run("key Space", "wait 5");
            Assert.Contains("FreeSpinsStart(Clone)/Description/Title: FREE SPINS", game.Screen);
            game.Run("tap FreeSpinsStart(Clone)/Description");
            Assert.Contains("FreeSpinsStart(Clone)/Start/Text: START", game.Screen);
            game.Run("tap FreeSpinsStart(Clone)/Start", "wait 5");
            Assert.DoesNotContain("FreeSpinsStart(Clone)", game.Screen);
            // The first free spin shows three scatters again: 4 left and 5 more.
            Assert.Contains("SpinButton/Text: 9", game.Screen);
            Assert.Contains("XPaysY: 3 x Gong pays 200.", game.Screen);
            // BBC, the settings' generation, hails the free spins' start with a voice-over.
            Assert.Equal(1, Game.Played("vo-free-games"));

            for (int i = 0; i < 30 && !game.Screen.Contains("Message: TOTAL WIN"); i++)
            {
                game.Run("wait 2");
            }
            game.Run("tap BigWinText(Clone)");
            Assert.Contains("BigWinSkin(Clone)/Amount: " + Model._freeSpinPayout.ToString("N0"), game.Screen);
            game.Run("tap BigWinText(Clone)", "wait 10");
            game.Run("tap MysteryGift(Clone)/Collect", "wait 3"); // the free spins' experience levels up: the server's mystery gift shows
            Assert.Contains("SpinButton/Text: SPIN!", game.Screen);
            Assert.Contains("SlotMachine(Clone)/SlotMachineUi(Clone)/slot-credit_balance-slotmachine/Credits/Text: " + Coins.ToString("N0"), game.Screen);

            // the free spins' experience reached level 2, which unlocks a machine
            game.Run("tap NewGameUnlocked(Clone)/Cancel", "wait 1");
            double coins = Coins;
            game.Run("key Space", "wait 0.5");
            Assert.Equal(coins - 100, Coins);

            // With the higher payout put first, a line of Gongs that outpays three scattered Gongs (2 times the bet)
            // takes the scatter's place, and a lower line of them is still paid beside it.
            CustomScatterPayout scatter = Model.GetCustomMechanics<CustomScatterPayout>();
            scatter._prioritiseByPayout = true;
            SymbolSpriteData[][] board = Enumerable.Range(0, 5).Select(reel => Enumerable.Range(0, 3).Select(row =>
                new SymbolSpriteData(reel < 3 && row == 0 ? scatter._symbol : SymbolValue.Low1)).ToArray()).ToArray();
            var results = new SlotMachineSpinResolverModel.RawSpinResults();
            PaylineResult lower = new PaylineResult(Model, PaylineResultMatchType.InARow, scatter._symbol, 3, false, string.Empty, 0, 1) { _payOut = 1 };
            PaylineResult higher = new PaylineResult(Model, PaylineResultMatchType.InARow, scatter._symbol, 3, false, string.Empty, 1, 1) { _payOut = 5 };
            results._paylines.Add(new List<PaylineResult> { lower });
            results._paylines.Add(new List<PaylineResult> { higher });
            scatter.OnBeforeDetermineBestResultOnPayline(board, results);
            Assert.Equal(new[] { lower, higher }, results._paylines.SelectMany(line => line));
            Assert.False(scatter._triggered);
        }

        [Fact]
        public void AutospinGoesOnAfterTheFreeSpinsItPlayedInto() => Domain.Run(AutospinFreeSpinsBody);

        static void AutospinFreeSpinsBody()
        {
            using var game = InMachine(UseServerReelStops);
            // The server's fifth reel stops show three scatters; the windows on the way wait for their buttons.
            game.Run("hold SpinButton 1.2");
            for (int i = 0; i < 90 && Model._numSpins < 17; i++)
            {
                game.Run("wait 1", "tap FreeSpinsStart(Clone)/Description", "tap FreeSpinsStart(Clone)/Start", "tap BigWinText(Clone)",
                    "tap MysteryGift(Clone)/Collect", "tap NewGameUnlocked(Clone)/Cancel", "tap WinnerBonus(Clone)/Collect", "tap MasteryStars(Clone)/Ok");
            }
            // Five spins and ten free spins (five won again), then the autospin goes on.
            Assert.True(Model._numSpins >= 17);
            Assert.True(SlotMachine.instance._isAutoSpinning);
        }

        [Fact]
        public void AutospinHeldOnASpinThatWinsFreeSpinsShowsPushToStopAfterThem() => Domain.Run(AutospinLabelBody);

        static void AutospinLabelBody()
        {
            using var game = InMachine();
            // Three Gongs on the spin the hold starts: autospin comes on while its free spins are already won.
            Action undoStops = Game.StopReelsAt(8, 8, 8, 0, 0);
            game.Run("hold SpinButton 1.2");
            undoStops();
            // then three Tens: a retrigger's bigger total could win the winner bonus, whose reward ends the autospin
            Game.StopReelsAt(Game.THREE_TENS);
            bool freeSpun = false;
            for (int i = 0; i < 60 && !(freeSpun && Model._spinType == SlotMachineModel.SpinType.Paid); i++)
            {
                game.Run("wait 1", "tap FreeSpinsStart(Clone)/Description", "tap FreeSpinsStart(Clone)/Start", "tap BigWinText(Clone)", "tap WinnerBonus(Clone)/Collect", "tap MasteryStars(Clone)/Ok");
                freeSpun |= Model._spinType == SlotMachineModel.SpinType.FreeSpin;
            }
            Assert.True(freeSpun && SlotMachine.instance._isAutoSpinning);
            Assert.Contains("SpinButton/AutoSpin: Push to Stop", game.Screen);
        }

        [Fact]
        public void ThePaytableOpensFromTheMachineAndPagesThrough() => Domain.Run(PaytableBody);

        static void PaytableBody()
        {
            // Jade Garden, whose pay table the end opens, opens at level 2.
            using var game = InMachine(() => Game.OpenTheLockedMachines(keepTheJackpot: true));
            game.Run("tap Paytable", "wait 1");
            Assert.Contains("Paytable(Clone)/Caption: WILD SUN", game.Screen);
            // three Gongs give 5 free spins, and each Gong past three one more (CustomFreeSpins)
            game.Run("tap Paytable(Clone)/Forward");
            Assert.Contains("Paytable(Clone)/Caption: FREE SPINS", game.Screen);
            Assert.Contains("Feature/Text: 3+ GONG awards up to 7 FREE SPINS.", game.Screen);
            string[] pages = { "PAY TABLE", "PAY TABLE", "30 PAY LINES", "30 PAY LINES", "30 PAY LINES", "WILD SUN" };
            foreach (string caption in pages)
            {
                game.Run("tap Paytable(Clone)/Forward");
                Assert.Contains("Paytable(Clone)/Caption: " + caption, game.Screen);
            }
            Assert.Contains("Feature/PaytableSymbol(Clone)/Payouts/Text: 5: 60 | 4: 15 | 3: 2.5 | 2: 0.25", game.Screen);
            game.Run("tap Paytable(Clone)/Back");
            Assert.Contains("Paylines/PaytablePayline(Clone)/Number: 30", game.Screen);
            game.Run("tap Paytable(Clone)/Close", "wait 1");
            Assert.DoesNotContain("Paytable(Clone)", game.Screen);
            Assert.True(SlotMachine.instance._reelsHolder.gameObject.activeSelf);

            // every machine with a scatter symbol pays it by its own rules, which its pay table shows
            ToLobby(game);
            game.Run("tap JadeGarden", "wait 3", "tap Paytable", "wait 1");
            // it opens on its last page, the progressive jackpot's
            Assert.Contains("Paytable(Clone)/Pages/PaytablePage(Clone)/Progressive/Prize: 1,000,000", game.Screen);
            game.Run("tap Paytable(Clone)/Forward", "tap Paytable(Clone)/Forward");
            Assert.Contains("Feature/PaytableSymbol(Clone)/Payouts/Text: 5: 50 | 4: 10 | 3: 2", game.Screen);
            // its Pearls open its own bonus game (the selector), not a pachinko one
            game.Run("tap Paytable(Clone)/Forward");
            Assert.Contains("Paytable(Clone)/Caption: JADE GARDEN BONUS", game.Screen);
            game.Run("tap Paytable(Clone)/Close", "wait 1");
            Assert.DoesNotContain("Paytable(Clone)", game.Screen);
            ToLobby(game);
            game.Run("tap WillowBridge", "wait 3", "tap MachineSymbolTutorial(Clone)/Close", "wait 1", "tap Paytable", "wait 1");
            Assert.Contains("Feature/PaytableSymbol(Clone)/Payouts/Text: 5: 50 | 4: 10 | 3: 2", game.Screen);
            game.Run("tap Paytable(Clone)/Close", "wait 1");
            Assert.DoesNotContain("Paytable(Clone)", game.Screen);
        }

        [Fact]
        public void AMachineThatNamesHelpSymbolsOpensItsSymbolTutorialOnEntry() => Domain.Run(SymbolTutorialBody);

        static void SymbolTutorialBody()
        {
            using var game = new Game();
            Game.OpenTheLockedMachines();
            game.Run("tap GiftBox(Clone)/Collect", "wait 1", "tap WillowBridge", "wait 3");
            Assert.Contains("MachineSymbolTutorial(Clone)/Symbol1/Name: Gong", game.Screen);
            Assert.Contains("MachineSymbolTutorial(Clone)/Symbol2/Hint: Fans stand in for every symbol but Koi and Dragons.", game.Screen);
            game.Run("key Space", "wait 0.5");
            Assert.Equal(SlotMachine.State.Idle, SlotMachine.instance._state);
            game.Run("tap MachineSymbolTutorial(Clone)/Close", "wait 1", "key Space", "wait 0.5");
            Assert.DoesNotContain("MachineSymbolTutorial", game.Screen);
            Assert.Equal(SlotMachine.State.Spinning, SlotMachine.instance._state);
        }

        [Fact]
        public void TheJackpotBarFillsWithSunsAndPaysItsJackpot() => Domain.Run(JackpotBody);

        static void JackpotBody()
        {
            using var game = InMachine(UseServerReelStops);
            Assert.Contains("JackpotBar(Clone)/Spins: 0/30", game.Screen);
            PresistentJackpotMechanics jackpot = Model.GetCustomMechanics<PresistentJackpotMechanics>();
            jackpot._data._triggerCount = 29;
            double prize = jackpot._data._jackpotValue + 10;
            // The server's first reel stops show a Sun: the bar fills.
            game.Run("key Space", "wait 4");
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Model._symbolCollectionManagerModel._lastFinalBoardPositions);
            Assert.Contains("WinnerBonus(Clone)/Amount: " + prize.ToString("N0"), game.Screen);
            double coins = Coins;
            game.Run("tap WinnerBonus(Clone)/Collect", "wait 2");
            Assert.Equal(coins + prize, Coins);
            Assert.Contains("JackpotBar(Clone)/Spins: 0/30", game.Screen);
        }

        [Fact]
        public void AWinOfFiveBetsLevelsTheWinnerBonusUpOnItsMeterAndPaysItsReward() => Domain.Run(WinnerBonusBody);

        static void WinnerBonusBody()
        {
            using var game = InMachine();
            // A win of 17.9 bets (a big win): over the first tier's goal of 5 bets, whose reward is 2 bets.
            Action undoStops = Game.StopReelsAt(27, 18, 28, 10, 3);
            game.Run("key Space", "wait 4");
            undoStops();
            const string levelUp = "SlotMachine(Clone)/SlotMachineUi(Clone)/WinnerBonus/LevelUp: WINNER BONUS LEVEL UP!";
            for (int i = 0; i < 30 && !game.Screen.Contains(levelUp); i++)
            {
                game.Run("tap BigWinText(Clone)", "wait 0.2");
            }
            Assert.Contains(levelUp, game.Screen);
            game.Run("wait 2");
            Assert.DoesNotContain(levelUp, game.Screen);
            for (int i = 0; i < 10 && !game.Screen.Contains("WinnerBonus(Clone)/Amount"); i++)
            {
                game.Run("tap MasteryStars(Clone)/Ok", "wait 1");
            }
            Assert.Contains("WinnerBonus(Clone)/Amount: 200", game.Screen);
            double coins = Coins;
            game.Run("tap WinnerBonus(Clone)/Collect", "wait 2");
            Assert.Equal(coins + 200, Coins);
        }

        [Fact]
        public void BackToTheLobbyAndIntoAnotherMachineKeepsEachMachinesBet() => Domain.Run(BackBody);

        static void BackBody()
        {
            using var game = InMachine();
            game.Run("tap BetPlus", "key Escape", "wait 2");
            Assert.Null(GameObject.Find("SlotMachine(Clone)"));
            Assert.Contains("TiledLobby(Clone)/Scroll/Grid/ChinaSun/", game.Screen);
            ToLobby(game);

            game.Run("tap CityLights", "wait 3");
            Assert.Equal("CityLights", SlotMachine.instance._themeId);
            // its bet of 100 shows with the ante of its tournament
            Assert.Contains("TopBar(Clone)/Machine/Bet/Text: 110", game.Screen);
            ToLobby(game);

            game.Run("tap ChinaSun", "wait 3");
            Assert.Equal("ChinaSun", SlotMachine.instance._themeId);
            Assert.Contains("TopBar(Clone)/Machine/Bet/Text: 200", game.Screen);
        }
    }
}
