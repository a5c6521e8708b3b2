using UnityEngine;
using Xunit;

// Every test drives the engine through static state; they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class BootTests
    {
        [Fact]
        public void BootReachesTheLobby() => Domain.Run(BootReachesTheLobbyBody);

        static void BootReachesTheLobbyBody()
        {
            using var game = new Game();
            Assert.True(Brain.FullyLoaded);
            Assert.Contains("/Scroll/Grid/ChinaSun/", game.Screen);
            Assert.Contains("TopBar(Clone)/slot-credit_balance-lobby/Credits/Text: 100,000", game.Screen);
        }
    }
}
