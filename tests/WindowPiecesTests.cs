using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The pieces that the win, store, promo and runner views carry, seen acting in play.</summary>
    public class WindowPiecesTests
    {
        static int Played(string sound) => AudioPlayerStatsClient.instance._audios._list.Single(e => e._sound == sound)._numPlayed;

        static Transform Find(string path) => GameObject.Find(path).transform;

        [Fact]
        public void WinsShowTheirMessagesSoundsAndBigWinSkin() => Domain.Run(WinsBody);

        static void WinsBody()
        {
            using var game = new Game();
            game.Run("tap GiftBox(Clone)/Collect", "wait 1", "tap ChinaSun", "wait 3");
            // The forced first win: a short message, the amount over the credits, the small win sound, coins hitting the meter.
            ParticleSystem coinHit = Find("TopBar(Clone)/Credits/CoinHit").GetComponent<ParticleSystem>();
            game.Run("key Space");
            for (int i = 0; i < 100 && !coinHit.isPlaying; i++) game.Run("wait 0.1");
            Assert.True(coinHit.isPlaying);
            Assert.Contains("RegularWinMessages(Clone)/Text: ", game.Screen);
            Assert.Contains("WinAmount(Clone): +" + SlotMachine.instance._model._currentSpinResultSummary._totalPayout.ToString("N0"), game.Screen);
            Assert.Equal(1, Played("win-small"));
            game.Run("wait 4");
            Assert.False(coinHit.isPlaying);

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
            Assert.Equal(1, Played("win-big"));
            Transform title = Find("BigWinText(Clone)/BigWinSkin(Clone)/Message");
            game.Run("tap BigWinText(Clone)", "tap BigWinText(Clone)", "wait 0.3");
            Assert.True(title.localScale.x < 1f);
        }
    }
}
