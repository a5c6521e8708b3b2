using System;
using System.Linq;
using System.Threading.Tasks;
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

        [Fact]
        public void TheTuningsThemeDataNamesTheLobbysMachinesAndBets() => Domain.Run(TheTuningsThemeDataNamesTheLobbysMachinesAndBetsBody);

        /// <summary>The tuning's theme data lists the lobby's machines with their bets. One bet line ends in a space, so
        /// its machine isn't read, and reading it ends.</summary>
        static void TheTuningsThemeDataNamesTheLobbysMachinesAndBetsBody()
        {
            using var game = new Game();
            // as a later start reads the downloaded tuning from its cache
            TuningDataManager._cachedData = TuningDataManager._data;
            TuningDataManager._cachedData._gameSettingsThemeData = "ChinaSun\nbetOverrides: 100,200,500\ndefaultbet: 1\nunlock: 1\n"
                + "CityLights\nbetOverrides: 100,200,500,1000,2000,5000,10000,20000,50000,100000 \ndefaultbet: 2\nunlock: 1\n"
                + "JadeGarden\nbetOverrides: 100,200\ndefaultbet: 0\nunlock: 1\n";
            Task read = Task.Run(GameSettings.instance.AddOnTuningDataLoadedCallback);
            Assert.True(read.Wait(TimeSpan.FromSeconds(30)), "the theme data is read");
            Assert.Equal(new[] { "ChinaSun", "JadeGarden" }, GameSettings.instance._themes.Select(theme => theme._id));
            Assert.Equal(new[] { "100,200,500", "100,200" }, GameSettings.instance._betRangeOverrides.Select(bets => bets._betRange));
        }
    }
}
