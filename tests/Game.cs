using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The game started by the host on a temporary save folder and a free server port.</summary>
    public sealed class Game : IDisposable
    {
        public readonly GameHost Host = new GameHost(TextWriter.Null);
        public readonly string Save = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

        /// <summary>Boots the game, with the settings for a generation when one is named (as the host's argument does).</summary>
        public Game(float seconds = 5, string generation = null)
        {
            Host.Boot(Save, 0, generation);
            Host.Execute("wait " + seconds);
        }

        public string Screen => GameHost.Screen();

        public void Run(params string[] commands)
        {
            foreach (string c in commands) Host.Execute(c);
        }

        /// <summary>One spin, run until the machine is idle again (a big win takes longer); a winner bonus that the spin fills is collected.</summary>
        public void SpinAndSettle()
        {
            Run("key Space", "wait 1");
            for (int i = 0; i < 60; i++)
            {
                if (Screen.Contains("WinnerBonus(Clone)")) Run("tap WinnerBonus(Clone)/Collect");
                else if (SlotMachine.instance._state == SlotMachine.State.Idle && UiManager.instance._state == UiState.SlotMachine) return;
                Run("wait 0.5");
            }
        }

        /// <summary>A new player in a machine: Jade Garden and Willow Bridge opened (Jade Garden's jackpot taken before), the welcome gift collected,
        /// the machine entered (a check that the loading shows something, where given, is read meanwhile) and the
        /// tournament's bet window and the symbol tutorial, where the machine has them, closed.</summary>
        public static Game InMachine(string machine, Action beforeEntering = null, Func<bool> whileLoading = null)
        {
            var game = new Game();
            OpenTheLockedMachines();
            beforeEntering?.Invoke();
            game.Run("tap GiftBox(Clone)/Collect", "wait 1", "tap " + machine);
            bool seen = whileLoading == null;
            for (int i = 0; i < 15; i++)
            {
                game.Run("wait 0.2");
                seen |= whileLoading?.Invoke() == true;
            }
            Assert.True(seen);
            game.Run("tap TournamentBet(Clone)/Close", "tap MachineSymbolTutorial(Clone)/Close", "wait 1");
            Assert.Equal(machine, SlotMachine.instance._themeId);
            return game;
        }

        /// <summary>The tuning's forced first win, played on three Tens (a random win, its count-up and the windows it
        /// brings, could hold the next spin).</summary>
        public void PlayTheFirstWin()
        {
            Action undoStops = StopReelsAt(SlotMachine.instance._themeId == "JadeGarden" ? JADE_THREE_TENS : THREE_TENS);
            SpinAndCloseWindows();
            undoStops();
        }

        /// <summary>One spin, settled, and the windows its win brings closed.</summary>
        public void SpinAndCloseWindows()
        {
            SpinAndSettle();
            CloseWinWindows();
        }

        /// <summary>The windows a win brings (a big win, a winner bonus, mastery stars, rate us, the server's jackpot)
        /// closed, as each shows, until the machine is idle again: a bigger win counts up before they show.</summary>
        public void CloseWinWindows()
        {
            string[] windows = { "BigWinSkin(Clone)", "WinnerBonus(Clone)", "MasteryStars(Clone)", "RateUs(Clone)", "JackpotWinner(Clone)" };
            for (int i = 0; i < 30 && (windows.Any(Screen.Contains) || SlotMachine.instance._state != SlotMachine.State.Idle || UiManager.instance._state != UiState.SlotMachine); i++)
            {
                Run("tap BigWinText(Clone)", "tap WinnerBonus(Clone)/Collect", "tap MasteryStars(Clone)/Ok", "tap RateUs(Clone)/Later", "tap JackpotWinner(Clone)/Close", "wait 1");
            }
        }

        /// <summary>Runs frames until the screen shows the text, or 30 s of game time: what waits on the server stand-in
        /// (promos, receipts, gifts) answers in real time, which game time outruns.</summary>
        public bool WaitFor(string text)
        {
            for (int i = 0; i < 300 && !Screen.Contains(text); i++)
            {
                System.Threading.Thread.Sleep(5);
                Run("wait 0.1");
            }
            return Screen.Contains(text);
        }

        /// <summary>Runs frames until the screen shows the text, which it must.</summary>
        public void Until(string text)
        {
            WaitFor(text);
            Assert.Contains(text, Screen);
        }

        /// <summary>How often a sound that the stats asset tracks has played.</summary>
        public static int Played(string sound) => AudioPlayerStatsClient.instance._audios._list.Single(e => e._sound == sound)._numPlayed;

        /// <summary>Three Tens on the middle line in every built-in machine: a small win that brings no window.</summary>
        public static readonly int[] THREE_TENS = { 3, 1, 1, 0, 0 };

        /// <summary>Jade Garden's strips: three Tens on the middle line, with no Pearl or Gong on the board.</summary>
        public static readonly int[] JADE_THREE_TENS = { 3, 13, 11, 0, 12 };

        /// <summary>Every later spin stops the reels at these strip positions, until the returned call undoes it.</summary>
        public static Action StopReelsAt(params int[] stops)
        {
            SymbolCollectionManagerModel model = SlotMachine.instance._model._symbolCollectionManagerModel;
            Action<System.Collections.Generic.List<int>, BoardGenerationPhase> set = (positions, phase) =>
            {
                for (int i = 0; positions != null && i < stops.Length; i++) positions[i] = stops[i];
            };
            model.OnBeforeBoardGeneration += set;
            return () => model.OnBeforeBoardGeneration -= set;
        }

        /// <summary>A new player in the lobby reaches level 2, where Jade Garden opens (unless the test plays it, the
        /// server's jackpot win there was taken before), and has Willow Bridge, which the start key buys, open.</summary>
        public static void OpenTheLockedMachines(bool keepTheJackpot = false)
        {
            Brain.instance._xp.IncrementLevel();
            DataPersister.instance._data.unlockedMachines.Add("WillowBridge");
            UILobby.instance.ResetTags();
            if (!keepTheJackpot) DataPersister.instance._data.claimedGifts.Add("jade-jackpot-win-1");
        }

        public void Dispose()
        {
            EngineLoop.Quit();
            Host.Server?.Stop();
            // The server may still be writing the save the quit sent.
            try { Directory.Delete(Save, true); } catch (IOException) { }
        }
    }
}
