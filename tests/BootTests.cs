using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

// Every test drives the one engine and game in this process, whose state is static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class BootTests
    {
        [Fact]
        public void BootReachesTheLobby()
        {
            string save = Path.Combine(Path.GetTempPath(), "boot-test-" + Guid.NewGuid().ToString("N"));
            var host = new GameHost(TextWriter.Null);
            try
            {
                host.Boot(save, 0);
                host.Execute("wait 5");

                Assert.True(Brain.FullyLoaded);
                string screen = GameHost.Screen();
                Assert.Contains("/Scroll/Grid/ChinaSun/", screen);
                Assert.Contains("TopBar(Clone)/Credits/Text: 100,000", screen);
            }
            finally
            {
                EngineLoop.Quit();
                host.Server?.Stop();
                Directory.Delete(save, true);
            }
        }
    }
}
