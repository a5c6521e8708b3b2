using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>The machines' spin mechanics, each seen in a spin on reel stops the test sets.</summary>
    public class MechanicsTests
    {
        static SlotMachineModel Model => SlotMachine.instance._model;

        static SymbolSpriteData[][] Board => Model._symbolCollectionManagerModel._finalBoard;

        static PaylineResult Line(int id) => Model._currentPaylineResults.Single(r => r._paylineId == id && r._match == PaylineResultMatchType.InARow);

        /// <summary>The next spin is a free spin, the last of the round.</summary>
        static void InFreeSpins()
        {
            Model._numFreeSpins = 1;
            Model.EnableFreeSpinMode();
        }

        static int Count(SymbolValue symbol, params int[] reels) => reels.Sum(r => Board[r].Count(s => s._symbolValue == symbol));

        [Fact]
        public void CityLightsSunLinesPayDoubleSunsDoubleTheLinesTheyCompleteAndAFullSunReelSpreadsSuns() => Domain.Run(CityLightsBaseBody);

        static void CityLightsBaseBody()
        {
            using var game = Game.InMachine("CityLights");
            game.PlayTheFirstWin();
            // Three Suns on the middle line: 2.5 times the bet, doubled.
            Game.StopReelsAt(0, 19, 12, 0, 0);
            game.SpinAndCloseWindows();
            Assert.Equal(5, Line(0)._payOut);
            Assert.Equal(2, Line(0)._multiplier);
            // Sun, Lantern, Sun, Lantern on line 10: four Lanterns pay 1 times the bet, doubled by the Suns that stand in.
            Assert.Equal(2, Line(9)._payOut);
            Assert.Equal(2, Line(9)._multiplier);

            // Suns fill the centre reel: the side reels get Suns of their own.
            Game.StopReelsAt(0, 0, 30, 0, 0);
            game.SpinAndCloseWindows();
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
            using var game = Game.InMachine("CityLights");
            game.PlayTheFirstWin();
            InFreeSpins();
            // Stars show on the first three reels, in the middle row.
            Game.StopReelsAt(20, 20, 20, 0, 0);
            game.Run("key Space", "wait 1");
            Assert.Equal(new[] { 6, 6, 6, 0, 0 }, Model._symbolCollectionManagerModel._lastFinalBoardPositions);
            Assert.Equal(3, Count(SymbolValue.Hi_Bonus, 0, 1, 2));
            Assert.Equal(SymbolValue.Hi_Bonus, Board[0][0]._symbolValue);
            // Dragon, Sun, Sun on line 9: three Dragons pay 1 times the bet, doubled by the Suns and again in free spins.
            Assert.Equal(4, Line(8)._payOut);
            CustomCoinRewards coins = Model.GetCustomMechanics<CustomCoinRewards>();
            Assert.True(coins._triggered);
            Assert.Contains(coins._winAmount / (double)Model._lastBetAmount, new[] { 2.0, 5.0, 10.0 });
            // Every win on this board holds a Sun that stands in, so the lines pay 1.6 times the bet, doubled twice.
            Assert.Equal(6.4 * Model._lastBetAmount + coins._winAmount, Model._currentSpinResultSummary._totalPayout, 6);
        }

        [Fact]
        public void CityLightsFreeSpinsLockSunReels() => Domain.Run(CityLightsStickyBody);

        static void CityLightsStickyBody()
        {
            using var game = Game.InMachine("CityLights");
            game.PlayTheFirstWin();
            InFreeSpins();
            Model._freeSpinCnt = 1;
            // After the first free spin the draw never keeps the reels as they are.
            Model.GetCustomMechanics<CustomStickyWildsFreeSpins>()._weightsMap[0].weight = 0;
            Game.StopReelsAt(0, 0, 0, 0, 0);
            game.Run("key Space", "wait 1");
            Assert.True(Model._symbolCollectionManagerModel._lockedReels[2]);
            Assert.Equal(8, Model._symbolCollectionManagerModel._lastFinalBoardPositions[2]);
            Assert.Equal(SymbolValue.Hi_Wild, Board[2][0]._symbolValue);
        }

        [Fact]
        public void JadeGardenPearlsGiveBonusPlaysDragonsPayADrawnRewardAndMysteriesTurnReal() => Domain.Run(JadeGardenBody);

        static void JadeGardenBody()
        {
            using var game = Game.InMachine("JadeGarden");
            game.PlayTheFirstWin();
            // Three mysteries on the first reel, and Dragons on the middle line.
            Game.StopReelsAt(33, 29, 11, 31, 11);
            game.SpinAndCloseWindows();
            SymbolValue mystery = Board[0][0]._symbolValue;
            Assert.Contains(mystery, new[] { SymbolValue.Mid4, SymbolValue.Hi_Wild });
            Assert.All(Board[0], s => Assert.Equal(mystery, s._symbolValue));
            Assert.Contains(Line(0)._payOut, new[] { 2.0, 5.0 });

            // Four pearls: two bonus plays (and no Koi turns a reel wild). None on the first reel: mysteries turned
            // into Suns lock it, and a locked reel stays wild.
            SonicTuning.instance._firstWildStackChance = SonicTuning.instance._secondWildStackChance = 0;
            Game.StopReelsAt(2, 6, 6, 8, 6);
            game.Run("key Space", "wait 1");
            Assert.Equal(4, Model._currentSpinResultSummary._minigamePaylines[0]._count);
            Assert.Equal(2, Model._currentSpinResultSummary._minigamePlays);
        }

        [Fact]
        public void JadeGardenSunsDoubleTheirLinesAndGongsWithPearlsPayTogether() => Domain.Run(JadeGardenTogetherBody);

        static void JadeGardenTogetherBody()
        {
            using var game = Game.InMachine("JadeGarden");
            game.PlayTheFirstWin();
            // Five Jacks on the middle line, a Sun among them: 0.8 times the bet, doubled.
            Game.StopReelsAt(2, 22, 28, 0, 21);
            game.SpinAndCloseWindows();
            Assert.Equal(1.6, Line(0)._payOut, 6);
            Assert.Equal(0.1, Line(10)._payOut, 6);

            // Two Gongs and two Pearls: too few of each, but four together pay once the bet.
            Game.StopReelsAt(15, 7, 10, 8, 1);
            game.Run("key Space", "wait 1");
            PaylineResult together = Model._currentPaylineResults.Single(r => r._groupName == "GongsAndPearls");
            Assert.Equal(4, together._count);
            Assert.Equal(1, together._payOut);
            Assert.Equal(0, Model._currentSpinResultSummary._freeSpins);
        }

        /// <summary>Jade Garden, where a Koi always turns its reel wild and the runner never catches it.</summary>
        static Game InJadeGardenWhereEachKoiTurnsWild()
        {
            var game = Game.InMachine("JadeGarden");
            game.PlayTheFirstWin();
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
            Game.StopReelsAt(36, 2, 16, 29, 14);
            game.SpinAndCloseWindows();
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
            Game.StopReelsAt(2, 0, 16, 0, 1);
            game.SpinAndCloseWindows();
            Game.StopReelsAt(7, 0, -1, 0, 1);
            game.SpinAndCloseWindows();
            // At the cap no Koi rolls, and both held reels are still wild.
            Game.StopReelsAt(-1, 0, -1, 0, 1);
            game.SpinAndCloseWindows();
            Assert.All(Board[0].Concat(Board[2]), s => Assert.Equal(SymbolValue.Hi_Wild, s._symbolValue));
        }

        [Fact]
        public void JadeGardenAReelLockedOnTheLastFreeSpinIsHeldAsShownOnThePaidSpin() => Domain.Run(JadeGardenLastFreeSpinLockBody);

        static void JadeGardenLastFreeSpinLockBody()
        {
            using var game = Game.InMachine("JadeGarden");
            game.PlayTheFirstWin();
            SonicTuning.instance._firstWildStackChanceFreeSpins = 1;
            SonicTuning.instance._firstWildStackChance = SonicTuning.instance._secondWildStackChance = 0;
            SonicTuning.instance._captureAnimalChance = 0;
            InFreeSpins();
            // One Koi, on the last reel.
            Game.StopReelsAt(2, 0, 2, 0, 0);
            game.SpinAndCloseWindows();
            Assert.Equal(4, Model.GetCustomMechanics<CustomLockedReelSymbolSwap>()._swapReel);
            Game.StopReelsAt(2, 0, 0, 0, -1);
            game.SpinAndCloseWindows();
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
            Game.StopReelsAt(2, 0, 15, 0, 1);
            game.Run("key Space", "wait 0.3", "key Space", "wait 3");
            Assert.Equal(2, Model.GetCustomMechanics<CustomLockedReelSymbolSwap>()._swapSymbol);
            Assert.All(ReelManagerView.instance.GetSymbols(2), s => Assert.Equal(SymbolValue.Hi_Wild, s._SymbolValue));
        }

        [Fact]
        public void ChinaSunMarksEachWinsCellsAndScattersApart() => Domain.Run(ChinaSunHighlightsBody);

        static void ChinaSunHighlightsBody()
        {
            using var game = Game.InMachine("ChinaSun");
            game.PlayTheFirstWin();
            // Three Gongs, and four Tens on line 22.
            Game.StopReelsAt(7, 8, 23, 30, 20);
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
            using var game = Game.InMachine("ChinaSun");
            game.PlayTheFirstWin();
            // Two Gongs on the first four reels, none on the last.
            Game.StopReelsAt(7, 26, 14, 11, 16);
            game.Run("key Space", "wait 3");
            Assert.Equal("Anticipation", ReelSpinManager.instance._currentReelSpinStatsName);
            Assert.Equal(SlotMachine.State.Spinning, SlotMachine.instance._state);
            game.Run("wait 3");
            Assert.NotEqual(SlotMachine.State.Spinning, SlotMachine.instance._state);

            // A spin without the two Gongs stops in the usual time.
            Game.StopReelsAt(0, 0, 0, 0, 0);
            game.Run("key Space", "wait 3");
            Assert.NotEqual("Anticipation", ReelSpinManager.instance._currentReelSpinStatsName);
            Assert.NotEqual(SlotMachine.State.Spinning, SlotMachine.instance._state);
        }

        [Fact]
        public void CityLightsAReelOfLanternsWinsFreeSpins() => Domain.Run(LanternsBody);

        static void LanternsBody()
        {
            using var game = Game.InMachine("CityLights");
            game.PlayTheFirstWin();
            Game.StopReelsAt(0, 0, 0, 0, 31);
            game.Run("key Space", "wait 1");
            Assert.All(Board[4], s => Assert.Equal(SymbolValue.Mid1, s._symbolValue));
            Assert.Equal(5, Model._currentSpinResultSummary._freeSpins);
            Assert.Contains(Model._currentSpinResultSummary._freeSpinsPaylines, r => r._symbol == SymbolValue.Mid1);
        }

        [Fact]
        public void WillowBridgeFansStandInAnywhereAndKoiOnTheSecondReel() => Domain.Run(SubstitutionsBody);

        static void SubstitutionsBody()
        {
            using var game = Game.InMachine("WillowBridge");
            game.PlayTheFirstWin();
            // Ten, Koi, Fan, Ten, Lantern on the middle line: four Tens.
            Game.StopReelsAt(3, 4, 12, 10, 1);
            game.Run("key Space", "wait 1");
            Assert.Equal(SymbolValue.Low1, Line(0)._symbol);
            Assert.Equal(4, Line(0)._count);
            Assert.Equal(0.3, Line(0)._payOut, 6);
        }

        [Fact]
        public void WillowBridgeFreeSpinsPlayThePickedReelsThenTheNormalOnes() => Domain.Run(PickedReelsBody);

        static void PickedReelsBody()
        {
            using var game = Game.InMachine("WillowBridge");
            game.PlayTheFirstWin();
            // Three Gongs: the pick of reels.
            Game.StopReelsAt(8, 8, 8, 0, 0);
            game.Run("key Space", "wait 8", "tap FreeSpinsPick(Clone)/Options/Dragons", "wait 1");
            Assert.Equal(10, Model._numFreeSpins);

            // The round's only free spin, on the Dragons reels: Dragons fill the top and bottom lines.
            Model._numFreeSpins = 1;
            Game.StopReelsAt(3, 3, 3, 3, 3);
            game.Run("wait 8");
            Assert.Equal(20, Line(1)._payOut);
            Assert.Equal(20, Line(2)._payOut);

            // The windows the wins bring closed, the next, paid, spin is on the normal reels.
            game.CloseWinWindows();
            Game.StopReelsAt(0, 0, 0, 0, 0);
            game.Run("key Space", "wait 1");
            Assert.Equal(SymbolValue.Low3, Board[0][0]._symbolValue);
        }
    }
}
