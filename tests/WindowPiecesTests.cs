using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The pieces that the win, store, promo and runner views carry, seen acting in play.</summary>
    public class WindowPiecesTests
    {

        static Transform Find(string path) => GameObject.Find(path).transform;

        [Fact]
        public void WinsShowTheirMessagesSoundsAndBigWinSkin() => Domain.Run(WinsBody);

        static void WinsBody()
        {
            using var game = new Game();
            game.Run("tap GiftBox(Clone)/Collect", "wait 1", "tap ChinaSun", "wait 3");
            // The forced first win: a short message, the amount over the credits, the small win sound, coins hitting the meter.
            ParticleSystem coinHit = Find("SlotMachineUi(Clone)/slot-credit_balance-slotmachine/Credits/CoinHit").GetComponent<ParticleSystem>();
            System.Action undoStops = Game.StopReelsAt(Game.THREE_TENS);
            game.Run("key Space");
            for (int i = 0; i < 100 && !coinHit.isPlaying; i++) game.Run("wait 0.1");
            Assert.True(coinHit.isPlaying);
            Assert.Contains("RegularWinMessages(Clone)/Text: ", game.Screen);
            Assert.Contains("WinAmount(Clone): +" + SlotMachine.instance._model._currentSpinResultSummary._totalPayout.ToString("N0"), game.Screen);
            Assert.Equal(1, Game.Played("win-small"));
            game.Run("wait 4");
            Assert.False(coinHit.isPlaying);
            undoStops();

            // A big win (11.65 times the bet): the big win sound, the haze fading in and the ornament growing; a close shrinks the title.
            PredefinedReelIndexController._enableIndexes = true;
            PredefinedReelIndexController.LoadIndexesFromString("1,22,30,19,17");
            game.Run("key Space");
            for (int i = 0; i < 100 && GameObject.Find("BigWinText(Clone)/BigWinSkin(Clone)") == null; i++) game.Run("wait 0.1");
            SpriteRenderer haze = Find("BigWinText(Clone)/BigWinSkin(Clone)/Haze").GetComponent<SpriteRenderer>();
            Transform ornament = Find("BigWinText(Clone)/BigWinSkin(Clone)/Ornament");
            Assert.True(haze.color.a < 0.5f);
            Assert.Equal(Vector3.zero, ornament.localScale);
            game.Run("wait 1.5");
            Assert.Equal(0.6f, haze.color.a, 3);
            Assert.Equal(Vector3.one, ornament.localScale);
            Assert.Equal(1, Game.Played("win-big"));
            Transform title = Find("BigWinText(Clone)/BigWinSkin(Clone)/Message");
            game.Run("tap BigWinText(Clone)", "tap BigWinText(Clone)", "wait 0.3");
            Assert.True(title.localScale.x < 1f);
        }

        [Fact]
        public void TheDailyBonusCountsThePromosFillTheirTextsAndTheStoreTabsSwitchPages() => Domain.Run(StoreBody);

        static void StoreBody()
        {
            using var game = new Game();
            game.Run("tap GiftBox(Clone)/Collect", "wait 1", "tap ChinaSun", "wait 3");
            // The daily bonus window (in place of the wheel) counts its total up with the counter sound.
            GameSettings.instance._asset._useDailyWheel._value = false;
            game.Run("key Escape");
            game.Until("DailyBonus(Clone)/Bonus/Title: DAILY BONUS");
            game.Run("wait 1");
            Assert.Contains("DailyBonus(Clone)/Bonus/Total: ", game.Screen);
            Assert.DoesNotContain("DailyBonus(Clone)/Bonus/Total: 5,000", game.Screen);
            game.Run("wait 3");
            Assert.Contains("DailyBonus(Clone)/Bonus/Total: 5,000", game.Screen);
            Assert.Equal(1, Game.Played("daily-bonus-counter"));
            game.Run("tap DailyBonus(Clone)/Bonus/Collect");

            // The gift promo: its combo's amounts and the time left.
            game.Until("Window(Clone)/Coins: 10,000 COINS");
            Assert.Contains("Window(Clone)/Vip: +10 VIP POINTS", game.Screen);
            Assert.Contains("Window(Clone)/Timer: ENDS IN 59 MINUTES", game.Screen);
            game.Run("wait 1", "tap Window(Clone)/CollectButton");
            game.Until("Window(Clone)/StartButton");
            game.Run("wait 1", "tap Window(Clone)/StartButton", "wait 1");

            // The sale promo slides in and shows its first package.
            game.Run("tap TopBar(Clone)/slot-credit_balance-lobby/Credits/Buy");
            game.Until("Window(Clone)/Deal: BEST DEAL: $49.99 FOR 75000000 COINS, 5X BONUS");
            RectTransform panel = GameObject.Find("Window(Clone)").GetComponent<RectTransform>();
            Assert.True(panel.anchoredPosition.y < 0f);
            game.Run("wait 1");
            Assert.Equal(Vector2.zero, panel.anchoredPosition);

            // The store's tabs show one page at a time, the coins' first.
            game.Run("tap Window(Clone)/ShopNow");
            game.Until("CoinStore(Clone)/Packages/CoinPackage(Clone)");
            Assert.DoesNotContain("CoinStore(Clone)/Vip/", game.Screen);
            foreach (var (tab, shown, hidden) in new[] { ("VipTab", "Vip/Level: ", "Packages/"), ("CoinsTab", "Packages/CoinPackage(Clone)", "Vip/") })
            {
                game.Run("tap CoinStore(Clone)/" + tab, "wait 1");
                Assert.Contains("CoinStore(Clone)/" + shown, game.Screen);
                Assert.DoesNotContain("CoinStore(Clone)/" + hidden, game.Screen);
            }
        }

        [Fact]
        public void TheRunnersGroundScrollsAndTheSkyTurnsWithIt() => Domain.Run(RunnerBody);

        static void RunnerBody()
        {
            using var game = new Game();
            Game.OpenTheLockedMachines();
            game.Run("tap GiftBox(Clone)/Collect", "wait 1", "tap JadeGarden", "wait 3", "tap TournamentBet(Clone)/Close", "wait 1");
            // The runner's track sits beside the reels, which move up and shrink to make room.
            Assert.Equal(new Vector3(0, 150, 0), SlotMachine.instance._reelsHolder.localPosition);
            Assert.Equal(0.8f, SlotMachine.instance._reelsHolder.localScale.x, 3);
            Transform ground = Find("Track(Clone)/Ground1");
            Transform sky = Find("SkyDome");
            // While the reels spin the ground scrolls; the first tile passes the barrier and goes round to the end,
            // behind the third.
            bool wentRound = false;
            float x = ground.position.x;
            game.Run("key Space");
            for (int i = 0; i < 100 && !wentRound; i++)
            {
                game.Run("wait 0.1");
                wentRound = ground.position.x > x + 10f;
                x = ground.position.x;
            }
            Assert.True(wentRound);
            Assert.NotEqual(0f, sky.localEulerAngles.y);
        }
    }
}
