/*
 * Each test drives a fresh Game through typed commands such as tap, wait and key, then checks the
 * Screen text and the persisted save data. Every test first collects the gift box and then enters
 * a machine, because the later steps start from inside one. The jackpot test forces the reel stops
 * and expects the server's jackpot payout. The promo tests wait for each window's button with
 * Until before tapping it, because the windows arrive in sequence.
 */
using Xunit;

namespace Tests
{
    /// <summary>The server's progressive jackpot, daily streak promo and mystery gift, played through the host's typed commands.</summary>
    public class ProgressiveAndGiftTests
    {
        /// <summary>
        /// The coin balance is read from the persisted save data, so the tests check what was
        /// stored and not what a meter shows.
        /// </summary>
        static double Coins => DataPersister.instance._data.numCoins;

        [Fact]
        public void TheJackpotMachineCountsThePoolAndPaysTheServersJackpotWin() => Domain.Run(JackpotBody);

        static void JackpotBody()
        {
            using var game = new Game();
            Game.OpenTheLockedMachines(keepTheJackpot: true);
            game.Run("tap GiftBox(Clone)/Collect", "wait 1", "tap JadeGarden", "wait 3");
            Assert.Contains("Tournament/Progressive/ProgressiveCounter(Clone)/Text: 1,000,000", game.Screen);

            Game.StopReelsAt(Game.JADE_THREE_TENS); // no window of the spin's own
            game.Run("key Space", "wait 6");
            Assert.Contains("JackpotWinner(Clone)/Amount: 1,000,000", game.Screen);
            // The sum is 125,000 minus the 100 bet plus the 1,000,000 jackpot; >= leaves room for
            // the Tens' own line win.
            Assert.True(Coins >= 125000 - 100 + 1000000);
            Assert.Contains("ProgressiveCounter(Clone)/Text: 0", game.Screen);
            game.Run("tap JackpotWinner(Clone)/Close", "wait 1");
            Assert.DoesNotContain("JackpotWinner(Clone)", game.Screen);
            // The static flag must clear once the dialog closes, or the reels would stay held.
            Assert.False(JackpotWinnerDialog._blockReels);
        }

        [Fact]
        public void TheServersStreakPromoStartsADailyStreak() => Domain.Run(StreakBody);

        static void StreakBody()
        {
            using var game = new Game();
            game.Run("tap GiftBox(Clone)/Collect", "wait 1", "tap ChinaSun", "wait 3", "key Escape", "wait 3",
                "tap DailyBonus(Clone)/Wheel/Spin", "wait 5", "tap DailyBonus(Clone)/Wheel/Popup/PopUp/Collect");
            game.Until("Window(Clone)/CollectButton");
            game.Run("wait 1", "tap Window(Clone)/CollectButton");
            // the streak promo shows after the gift promo
            game.Until("Window(Clone)/StartButton");
            game.Run("wait 1", "tap Window(Clone)/StartButton", "wait 1");
            // Single also fails if the promo created a second streak entry.
            ConsecPromoInfo streak = Assert.Single(DataPersister.instance._data.consecPromoInfo);
            Assert.Equal("daily-streak", streak._promoId);
        }

        [Fact]
        public void TheGiftPromoShowsAndPaysOnceWhenTheLobbyIsOnItsWayIntoAMachine() => Domain.Run(GiftPromoOnceBody);

        static void GiftPromoOnceBody()
        {
            using var game = new Game();
            Game.OpenTheLockedMachines();
            game.Run("tap GiftBox(Clone)/Collect", "wait 1", "tap ChinaSun", "wait 3");
            // as the new machine's Play Now does, the lobby goes on to Jade Garden; the daily wheel stops it there
            UILobby.instance.SetNextThemeToPlay("JadeGarden");
            game.Run("key Escape", "wait 3", "tap DailyBonus(Clone)/Wheel/Spin", "wait 5", "tap DailyBonus(Clone)/Wheel/Popup/PopUp/Collect", "wait 5", "tap JadeGarden");
            game.Until("Window(Clone)/CollectButton");
            // The balance is read before the collect tap, so the exact +10,000 below shows the
            // gift paid once and nothing else was added.
            double coins = Coins;
            game.Run("wait 1", "tap Window(Clone)/CollectButton");
            game.Until("Window(Clone)/StartButton");
            game.Run("wait 1", "tap Window(Clone)/StartButton", "wait 5");
            Assert.DoesNotContain("Window(Clone)", game.Screen);
            Assert.Equal(coins + 10000, Coins);
        }
    }
}
