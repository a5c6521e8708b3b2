using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The game started with each generation's settings, as the host's argument starts it, through a spin.</summary>
    public class GenerationTests
    {
        static double Coins => DataPersister.instance._data.numCoins;

        /// <summary>A new player of a generation in the built-in machine, after one spin that the tuning data makes win.</summary>
        static Game SpinIn(string generation, Action<Game> beforeEntering = null)
        {
            var game = new Game(5, generation);
            Assert.Equal(generation, GameSettings.instance._generation.ToString());
            beforeEntering?.Invoke(game);
            game.Run("tap GiftBox(Clone)/Collect", "wait 1", "tap ChinaSun", "wait 3");
            // Three Tens on the middle line: a win the credits count up in one step, with no winner bonus.
            Game.StopReelsAt(Game.THREE_TENS);
            double before = Coins;
            game.SpinAndSettle();
            double win = SlotMachine.instance._model._currentSpinResultSummary._totalPayout;
            Assert.True(win > 0);
            Assert.Equal(before - 100 + win, Coins);
            Assert.Contains("SlotMachine(Clone)/SlotMachineUi(Clone)/slot-credit_balance-slotmachine/Credits/Text: " + (before - 100 + win).ToString("N0"), game.Screen);
            return game;
        }

        [Fact]
        public void ClassicSpins() => Domain.Run(ClassicBody);

        static void ClassicBody()
        {
            using var game = SpinIn("Classic");
        }

        [Fact]
        public void SegaReelsBreatheUpBeforeTheySpin() => Domain.Run(SegaBody);

        static void SegaBody()
        {
            using var game = SpinIn("Sega");
            // the spin sequence's breathe-up blocks, which the other generations drop
            game.Run("key Space");
            Assert.Equal(ReelSpinMovement.BreatheUp, ReelSpinManager.instance._reelSpinInfos[0][0]._movement);
        }

        [Fact]
        public void SlotsVacationTilesTakeTheGenericBorder() => Domain.Run(SlotsVacationBody);

        static void SlotsVacationBody()
        {
            using var game = SpinIn("SlotsVacation", g =>
                Assert.Equal(4, UnityEngine.Object.FindObjectsOfType<Image>().Count(i => i.name == "sv-generic-border(Clone)")));
        }

        [Fact]
        public void SlotsVacationStorePackagesReadTimes() => Domain.Run(SlotsVacationStoreBody);

        static void SlotsVacationStoreBody()
        {
            using var game = new Game(5, "SlotsVacation");
            game.Run("tap GiftBox(Clone)/Collect", "wait 1", "tap TopBar(Clone)/slot-credit_balance-lobby/Credits/Buy", "wait 2");
            // 15,000,000 coins X 500% make the package's 75,000,000.
            Assert.Contains("CoinStore(Clone)/Packages/CoinPackage(Clone)/Symbol: X", game.Screen);
            Assert.Contains("CoinStore(Clone)/Packages/CoinPackage(Clone)/Bonus: 500%", game.Screen);
            Assert.Contains("CoinStore(Clone)/Packages/CoinPackage(Clone)/Total: 75,000,000 coins", game.Screen);
        }

        [Fact]
        public void LightsPaytableReadsTheJackpotInDollars() => Domain.Run(LightsPaytableBody);

        static void LightsPaytableBody()
        {
            using var game = new Game(5, "Lights");
            Game.OpenTheLockedMachines();
            game.Run("tap GiftBox(Clone)/Collect", "wait 1", "tap JadeGarden", "wait 3", "tap Paytable", "wait 1", "tap Paytable(Clone)/Back");
            // The last page is the progressive jackpot's, with its pool.
            Assert.Contains("Paytable(Clone)/Caption: Progressive Jackpot", game.Screen);
            Assert.Contains("Paytable(Clone)/Pages/PaytablePage(Clone)/Progressive/Prize: $1,000,000", game.Screen);
        }

        [Fact]
        public void LightsMachineUiSetsUpTheThemeAndLightsTheCredits() => Domain.Run(LightsBody);

        static void LightsBody()
        {
            using var game = new Game(5, "Lights");
            game.Run("tap GiftBox(Clone)/Collect", "wait 1", "tap ChinaSun", "wait 1.5");
            UiManagerLights lights = UiManagerLights.instance;
            // The machine's setup: its background and cabinets, the laughing head played at load, an animation per reel.
            Assert.Equal("background", lights._bgImages[0].sprite.name);
            Assert.Equal("cabinet-gold", lights._sideCabinetImages[1].sprite.name);
            Assert.Equal("machine-colors", lights._machineRainbow.name);
            Transform reels = SlotMachine.instance._reelsHolder;
            Assert.True(reels.Find("LaughingHead(Clone)").gameObject.activeSelf);
            Assert.Equal(5, Enumerable.Range(0, reels.childCount).Count(i => reels.GetChild(i).name == "ReelAnimation(Clone)"));
            Assert.False(lights._topInfoPanel.activeSelf);

            // A win lights the credits while they count up, for two seconds at least.
            Game.StopReelsAt(Game.THREE_TENS);
            game.Run("key Space");
            for (int i = 0; i < 100 && !lights._creditsHighlight.activeSelf; i++) game.Run("wait 0.1");
            Assert.True(lights._creditsHighlight.activeSelf);
            Assert.True(SlotMachine.instance._model._currentSpinResultSummary._totalPayout > 0);
            game.Run("wait 3");
            Assert.False(lights._creditsHighlight.activeSelf);
            Assert.False(reels.Find("LaughingHead(Clone)").gameObject.activeSelf);

            // Back in the lobby, the machine's animations are gone.
            game.Run("key Escape", "wait 1");
            Assert.Null(reels.Find("LaughingHead(Clone)"));
        }
    }
}
