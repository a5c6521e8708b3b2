using System;
using System.IO;
using Host;
using UnityEngine;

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

        public void Dispose()
        {
            EngineLoop.Quit();
            Host.Server?.Stop();
            // The server may still be writing the save the quit sent.
            try { Directory.Delete(Save, true); } catch (IOException) { }
        }
    }
}
