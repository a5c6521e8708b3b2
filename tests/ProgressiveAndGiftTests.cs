using Xunit;

namespace Tests
{
    /// <summary>The server's progressive jackpot, daily streak promo and mystery gift, played through the host's typed commands.</summary>
    public class ProgressiveAndGiftTests
    {
        static double Coins => DataPersister.instance._data.numCoins;

        [Fact]
        public void TheJackpotMachineCountsThePoolAndPaysTheServersJackpotWin() => Domain.Run(JackpotBody);

        static void JackpotBody()
        {
            using var game = new Game();
            game.Run("tap GiftBox(Clone)/Collect", "wait 1", "tap JadeGarden", "wait 3");
            Assert.Contains("Tournament/Progressive/ProgressiveCounter(Clone)/Text: 1,000,000", game.Screen);

            game.Run("key Space", "wait 6");
            Assert.Contains("JackpotWinner(Clone)/Amount: 1,000,000", game.Screen);
            Assert.True(Coins >= 125000 - 100 + 1000000);
            Assert.Contains("ProgressiveCounter(Clone)/Text: 0", game.Screen);
            game.Run("tap JackpotWinner(Clone)/Close", "wait 1");
            Assert.DoesNotContain("JackpotWinner(Clone)", game.Screen);
            Assert.False(JackpotWinnerDialog._blockReels);
        }
    }
}
