using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>The machines' spin mechanics, each seen in a spin on reel stops the test sets.</summary>
    public class MechanicsTests
    {
        /// <summary>A new player in a machine, the tuning's forced first win played: three Tens on the middle line in
        /// each machine (a random first win, its count-up and the windows it brings, could still hold the next spin).</summary>
        static Game InMachine(string machine)
        {
            var game = new Game();
            Game.OpenJadeGarden();
            game.Run("tap GiftBox(Clone)/Collect", "wait 1", "tap " + machine, "wait 3", "tap TournamentBet(Clone)/Close", "tap MachineSymbolTutorial(Clone)/Close", "wait 1");
            Assert.Equal(machine, SlotMachine.instance._themeId);
            Stops(3, 1, 1, 0, 12);
            Spin(game);
            return game;
        }

        /// <summary>A spin, settled, and the windows a win brings closed.</summary>
        static void Spin(Game game)
        {
            game.SpinAndSettle();
            for (int i = 0; i < 5 && new[] { "WinnerBonus(Clone)", "MasteryStars(Clone)", "RateUs(Clone)", "JackpotWinner(Clone)" }.Any(game.Screen.Contains); i++)
            {
                game.Run("tap WinnerBonus(Clone)/Collect", "tap MasteryStars(Clone)/Ok", "tap RateUs(Clone)/Later", "tap JackpotWinner(Clone)/Close", "wait 2");
            }
        }

        static SlotMachineModel Model => SlotMachine.instance._model;

        static SymbolSpriteData[][] Board => Model._symbolCollectionManagerModel._finalBoard;

        static PaylineResult Line(int id) => Model._currentPaylineResults.Single(r => r._paylineId == id && r._match == PaylineResultMatchType.InARow);

        /// <summary>Every later spin stops the reels at these strip positions.</summary>
        static void Stops(params int[] stops) => Game.StopReelsAt(stops);

        /// <summary>The next spin is a free spin, the last of the round.</summary>
        static void InFreeSpins()
        {
            Model._numFreeSpins = 1;
            Model.EnableFreeSpinMode();
        }

        static int Count(SymbolValue symbol, params int[] reels) => reels.Sum(r => Board[r].Count(s => s._symbolValue == symbol));

        [Fact]
        public void CityLightsSunLinesPayDoubleAndAFullSunReelSpreadsSuns() => Domain.Run(CityLightsBaseBody);

        static void CityLightsBaseBody()
        {
            using var game = InMachine("CityLights");
            // Three Suns on the middle line: 2.5 times the bet, doubled.
            Stops(0, 19, 12, 0, 0);
            Spin(game);
            Assert.Equal(5, Line(0)._payOut);
            Assert.Equal(2, Line(0)._multiplier);
            Assert.Equal(1, Line(9)._payOut);

            // Suns fill the centre reel: the side reels get Suns of their own.
            Stops(0, 0, 30, 0, 0);
            Spin(game);
            var changed = Model.GetCustomMechanics<CustomRandomSymbols>()._changedSymbols;
            foreach (int[] side in new[] { new[] { 0, 1 }, new[] { 3, 4 } })
            {
                var cells = side.SelectMany(r => Enumerable.Range(0, 3).Where(row => changed[r][row] != null).Select(row => Board[r][row]._symbolValue)).ToList();
                Assert.NotEmpty(cells);
                Assert.All(cells, s => Assert.Equal(SymbolValue.Hi_Wild, s));
            }
        }

        [Fact]
        public void CityLightsFreeSpinStarsGoToTheTopPayCoinsAndWinsPayDouble() => Domain.Run(CityLightsFreeSpinBody);

        static void CityLightsFreeSpinBody()
        {
            using var game = InMachine("CityLights");
            InFreeSpins();
            // Stars show on the first three reels, in the middle row.
            Stops(20, 20, 20, 0, 0);
            game.Run("key Space", "wait 1");
            Assert.Equal(new[] { 6, 6, 6, 0, 0 }, Model._symbolCollectionManagerModel._lastFinalBoardPositions);
            Assert.Equal(3, Count(SymbolValue.Hi_Bonus, 0, 1, 2));
            Assert.Equal(SymbolValue.Hi_Bonus, Board[0][0]._symbolValue);
            // Three Dragons on line 9 pay 1 times the bet, doubled in free spins.
            Assert.Equal(2, Line(8)._payOut);
            CustomCoinRewards coins = Model.GetCustomMechanics<CustomCoinRewards>();
            Assert.True(coins._triggered);
            Assert.Contains(coins._winAmount / (double)Model._lastBetAmount, new[] { 2.0, 5.0, 10.0 });
            Assert.Equal(3.2 * Model._lastBetAmount + coins._winAmount, Model._currentSpinResultSummary._totalPayout, 6);
        }

        [Fact]
        public void CityLightsFreeSpinsLockSunReels() => Domain.Run(CityLightsStickyBody);

        static void CityLightsStickyBody()
        {
            using var game = InMachine("CityLights");
            InFreeSpins();
            Model._freeSpinCnt = 1;
            // After the first free spin the draw never keeps the reels as they are.
            Model.GetCustomMechanics<CustomStickyWildsFreeSpins>()._weightsMap[0].weight = 0;
            Stops(0, 0, 0, 0, 0);
            game.Run("key Space", "wait 1");
            Assert.True(Model._symbolCollectionManagerModel._lockedReels[2]);
            Assert.Equal(8, Model._symbolCollectionManagerModel._lastFinalBoardPositions[2]);
            Assert.Equal(SymbolValue.Hi_Wild, Board[2][0]._symbolValue);
        }

        [Fact]
        public void JadeGardenPearlsGiveBonusPlaysDragonsPayADrawnRewardAndMysteriesTurnReal() => Domain.Run(JadeGardenBody);

        static void JadeGardenBody()
        {
            using var game = InMachine("JadeGarden");
            // Three mysteries on the first reel, and Dragons on the middle line.
            Stops(33, 29, 11, 31, 11);
            Spin(game);
            SymbolValue mystery = Board[0][0]._symbolValue;
            Assert.Contains(mystery, new[] { SymbolValue.Mid4, SymbolValue.Hi_Wild });
            Assert.All(Board[0], s => Assert.Equal(mystery, s._symbolValue));
            Assert.Contains(Line(0)._payOut, new[] { 2.0, 5.0 });

            // Four pearls: two bonus plays (and no Koi turns a reel wild). None on the first reel: mysteries turned
            // into Suns lock it, and a locked reel stays wild.
            SonicTuning.instance._firstWildStackChance = SonicTuning.instance._secondWildStackChance = 0;
            Stops(2, 6, 6, 8, 6);
            game.Run("key Space", "wait 1");
            Assert.Equal(4, Model._currentSpinResultSummary._minigamePaylines[0]._count);
            Assert.Equal(2, Model._currentSpinResultSummary._minigamePlays);
        }

        [Fact]
        public void JadeGardenSunsDoubleTheirLinesAndGongsWithPearlsPayTogether() => Domain.Run(JadeGardenTogetherBody);

        static void JadeGardenTogetherBody()
        {
            using var game = InMachine("JadeGarden");
            // Five Jacks on the middle line, a Sun among them: 0.8 times the bet, doubled.
            Stops(2, 22, 28, 0, 21);
            Spin(game);
            Assert.Equal(1.6, Line(0)._payOut, 6);
            Assert.Equal(0.1, Line(10)._payOut, 6);

            // Two Gongs and two Pearls: too few of each, but four together pay once the bet.
            Stops(15, 7, 10, 8, 1);
            game.Run("key Space", "wait 1");
            PaylineResult together = Model._currentPaylineResults.Single(r => r._groupName == "GongsAndPearls");
            Assert.Equal(4, together._count);
            Assert.Equal(1, together._payOut);
            Assert.Equal(0, Model._currentSpinResultSummary._freeSpins);
        }

        /// <summary>Jade Garden, where a Koi always turns its reel wild and the runner never catches it.</summary>
        static Game InJadeGardenWhereEachKoiTurnsWild()
        {
            var game = InMachine("JadeGarden");
            SonicTuning.instance._firstWildStackChance = SonicTuning.instance._secondWildStackChance = 1;
            SonicTuning.instance._captureAnimalChance = 0;
            return game;
        }

        [Fact]
        public void JadeGardenKoiTurnsItsReelWildAndLocksIt() => Domain.Run(JadeGardenKoiBody);

        static void JadeGardenKoiBody()
        {
            using var game = InJadeGardenWhereEachKoiTurnsWild();
            // One Koi, on the centre reel.
            Stops(36, 2, 16, 29, 14);
            Spin(game);
            Assert.All(Board[2], s => Assert.Equal(SymbolValue.Hi_Wild, s._symbolValue));
            Assert.Equal(2, Model.GetCustomMechanics<CustomLockedReelSymbolSwap>()._swapReel);
            Assert.True(Model._symbolCollectionManagerModel._lockedReels[2]);
            Assert.All(ReelManagerView.instance.GetSymbols(2), s => Assert.Equal(SymbolValue.Hi_Wild, s._SymbolValue));
        }

        [Fact]
        public void JadeGardenTwoLockedReelsStayWildOnTheSpinAfter() => Domain.Run(JadeGardenTwoLocksBody);

        static void JadeGardenTwoLocksBody()
        {
            using var game = InJadeGardenWhereEachKoiTurnsWild();
            // A Koi on the centre reel, then one on the first reel (the centre reel held): two reels locked.
            Stops(2, 0, 16, 0, 1);
            Spin(game);
            Stops(7, 0, -1, 0, 1);
            Spin(game);
            // At the cap no Koi rolls, and both held reels are still wild.
            Stops(-1, 0, -1, 0, 1);
            Spin(game);
            Assert.All(Board[0].Concat(Board[2]), s => Assert.Equal(SymbolValue.Hi_Wild, s._symbolValue));
        }

        [Fact]
        public void JadeGardenAReelLockedOnTheLastFreeSpinIsHeldAsShownOnThePaidSpin() => Domain.Run(JadeGardenLastFreeSpinLockBody);

        static void JadeGardenLastFreeSpinLockBody()
        {
            using var game = InMachine("JadeGarden");
            SonicTuning.instance._firstWildStackChanceFreeSpins = 1;
            SonicTuning.instance._firstWildStackChance = SonicTuning.instance._secondWildStackChance = 0;
            SonicTuning.instance._captureAnimalChance = 0;
            InFreeSpins();
            // One Koi, on the last reel.
            Stops(2, 0, 2, 0, 0);
            Spin(game);
            Assert.Equal(4, Model.GetCustomMechanics<CustomLockedReelSymbolSwap>()._swapReel);
            Stops(2, 0, 0, 0, -1);
            Spin(game);
            // The paid spin holds the wild last reel, and the board pays what the reel shows.
            SymbolCollectionManagerModel reels = Model._symbolCollectionManagerModel;
            Assert.Equal(reels._lastFinalBoardPositions[4], reels.GetCurrentReelIndex(4));
            Assert.All(Board[4], s => Assert.Equal(SymbolValue.Hi_Wild, s._symbolValue));
            Assert.Equal(Board[4].Select(s => s._symbolValue), ReelManagerView.instance.GetSymbols(4).Select(s => s._SymbolValue));
        }

        [Fact]
        public void JadeGardenAQuickStopStillTurnsTheKoisReelWild() => Domain.Run(JadeGardenQuickStopKoiBody);

        static void JadeGardenQuickStopKoiBody()
        {
            using var game = InJadeGardenWhereEachKoiTurnsWild();
            // One Koi, in the bottom row of the centre reel; a second press stops the reels early.
            Stops(2, 0, 15, 0, 1);
            game.Run("key Space", "wait 0.3", "key Space", "wait 3");
            Assert.Equal(2, Model.GetCustomMechanics<CustomLockedReelSymbolSwap>()._swapSymbol);
            Assert.All(ReelManagerView.instance.GetSymbols(2), s => Assert.Equal(SymbolValue.Hi_Wild, s._SymbolValue));
        }

        [Fact]
        public void ChinaSunMarksEachWinsCellsAndScattersApart() => Domain.Run(ChinaSunHighlightsBody);

        static void ChinaSunHighlightsBody()
        {
            using var game = InMachine("ChinaSun");
            // Three Gongs, and four Tens on line 22.
            Stops(7, 8, 23, 30, 20);
            game.Run("key Space", "wait 1");
            int[][] state = Model.GetCustomMechanics<CustomAnimationsBoardState>()._state;
            Assert.Equal(new[] { 1, 0, 2 }, state[0]);
            Assert.Equal(new[] { 1, 2, 0 }, state[1]);
            Assert.Equal(new[] { 2, 0, 1 }, state[2]);
            Assert.Equal(new[] { 1, 0, 0 }, state[3]);
            Assert.Equal(new[] { 0, 0, 0 }, state[4]);
        }

        [Fact]
        public void TwoGongsKeepTheLastReelSpinningInSuspense() => Domain.Run(AnticipationBody);

        static void AnticipationBody()
        {
            using var game = InMachine("ChinaSun");
            // Two Gongs on the first four reels, none on the last.
            Stops(7, 26, 14, 11, 16);
            game.Run("key Space", "wait 3");
            Assert.Equal("Anticipation", ReelSpinManager.instance._currentReelSpinStatsName);
            Assert.Equal(SlotMachine.State.Spinning, SlotMachine.instance._state);
            game.Run("wait 3");
            Assert.NotEqual(SlotMachine.State.Spinning, SlotMachine.instance._state);

            // A spin without the two Gongs stops in the usual time.
            Stops(0, 0, 0, 0, 0);
            game.Run("key Space", "wait 3");
            Assert.NotEqual("Anticipation", ReelSpinManager.instance._currentReelSpinStatsName);
            Assert.NotEqual(SlotMachine.State.Spinning, SlotMachine.instance._state);
        }

        [Fact]
        public void CityLightsAReelOfLanternsWinsFreeSpins() => Domain.Run(LanternsBody);

        static void LanternsBody()
        {
            using var game = InMachine("CityLights");
            Stops(0, 0, 0, 0, 31);
            game.Run("key Space", "wait 1");
            Assert.All(Board[4], s => Assert.Equal(SymbolValue.Mid1, s._symbolValue));
            Assert.Equal(5, Model._currentSpinResultSummary._freeSpins);
            Assert.Contains(Model._currentSpinResultSummary._freeSpinsPaylines, r => r._symbol == SymbolValue.Mid1);
        }

        [Fact]
        public void WillowBridgeFansStandInAnywhereAndKoiOnTheSecondReel() => Domain.Run(SubstitutionsBody);

        static void SubstitutionsBody()
        {
            using var game = InMachine("WillowBridge");
            // Ten, Koi, Fan, Ten, Lantern on the middle line: four Tens.
            Stops(3, 4, 12, 10, 1);
            game.Run("key Space", "wait 1");
            Assert.Equal(SymbolValue.Low1, Line(0)._symbol);
            Assert.Equal(4, Line(0)._count);
            Assert.Equal(0.3, Line(0)._payOut, 6);
        }

        [Fact]
        public void WillowBridgeFreeSpinsPlayThePickedReelsThenTheNormalOnes() => Domain.Run(PickedReelsBody);

        static void PickedReelsBody()
        {
            using var game = InMachine("WillowBridge");
            // Three Gongs: the pick of reels.
            Stops(8, 8, 8, 0, 0);
            game.Run("key Space", "wait 8", "tap FreeSpinsPick(Clone)/Options/Dragons", "wait 1");
            Assert.Equal(10, Model._numFreeSpins);

            // The round's only free spin, on the Dragons reels: Dragons fill the top and bottom lines.
            Model._numFreeSpins = 1;
            Stops(3, 3, 3, 3, 3);
            game.Run("wait 8");
            Assert.Equal(20, Line(1)._payOut);
            Assert.Equal(20, Line(2)._payOut);

            // The windows the wins bring closed, the next, paid, spin is on the normal reels.
            for (int i = 0; i < 30 && (SlotMachine.instance._state != SlotMachine.State.Idle || UiManager.instance._state != UiState.SlotMachine || game.Screen.Contains("BigWinSkin")); i++)
            {
                game.Run("tap BigWinText(Clone)", "tap WinnerBonus(Clone)/Collect", "tap MasteryStars(Clone)/Ok", "tap RateUs(Clone)/Later", "wait 2");
            }
            Stops(0, 0, 0, 0, 0);
            game.Run("key Space", "wait 1");
            Assert.Equal(SymbolValue.Low3, Board[0][0]._symbolValue);
        }
    }
}
