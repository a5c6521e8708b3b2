// Starts the game (arguments: the save folder, then a generation) and reads typed commands, one a line, from standard input.
using System;
using System.IO;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string save = args.Length > 0 ? args[0] : Path.Combine(Directory.GetCurrentDirectory(), "save");
            var host = new GameHost(Console.Out);
            host.Boot(save, -1, args.Length > 1 ? args[1] : null);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine("> " + line);
                if (!host.Execute(line)) break;
            }
            UnityEngine.EngineLoop.Quit();
            host.Server.Stop();
            return 0;
        }
    }
}
