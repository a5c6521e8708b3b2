// Stand-in for CUDLR's Console (CUDLR.Console): the debug console's log and its commands. Commands are
// the static methods marked with [CUDLR.Command] in the loaded assemblies; a command line sent from
// the web page is queued and run on the main thread by the Server on its next frame.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace CUDLR
{
    public static class Console
    {
        const int MAX_LINES = 2000;

        static readonly object _lock = new object();
        static readonly LinkedList<string> _lines = new LinkedList<string>();
        static readonly Queue<QueuedCommand> _queue = new Queue<QueuedCommand>();
        static Dictionary<string, CommandAttribute> _commands;

        public static void Log(string message)
        {
            lock (_lock)
            {
                _lines.AddLast(message);
                if (_lines.Count > MAX_LINES)
                    _lines.RemoveFirst();
            }
        }

        /// <summary>Queues a command line ("name arg1 arg2"); an unknown name is answered in the log.</summary>
        public static void Run(string commandLine)
        {
            string[] words = (commandLine ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;
            Log("> " + commandLine.Trim());
            CommandAttribute command;
            if (!Commands.TryGetValue(words[0].ToLowerInvariant(), out command))
            {
                Log("Unknown command: " + words[0]);
                return;
            }
            lock (_lock)
                _queue.Enqueue(new QueuedCommand { command = command, args = words[1..] });
        }

        internal static string Output
        {
            get
            {
                lock (_lock)
                    return string.Join("\n", _lines);
            }
        }

        internal static bool HasQueued
        {
            get
            {
                lock (_lock)
                    return _queue.Count > 0;
            }
        }

        /// <summary>Runs the queued commands; called on the main thread.</summary>
        internal static void Update()
        {
            while (true)
            {
                QueuedCommand next;
                lock (_lock)
                {
                    if (_queue.Count == 0)
                        return;
                    next = _queue.Peek();
                }
                try
                {
                    next.command.callback(next.args);
                }
                catch (Exception e)
                {
                    Log("Command " + next.command.command + " failed: " + (e.InnerException ?? e).Message);
                }
                lock (_lock)
                    _queue.Dequeue();
            }
        }

        static Dictionary<string, CommandAttribute> Commands
        {
            get
            {
                lock (_lock)
                {
                    if (_commands == null)
                        _commands = FindCommands();
                    return _commands;
                }
            }
        }

        static Dictionary<string, CommandAttribute> FindCommands()
        {
            var found = new Dictionary<string, CommandAttribute>();
            Assembly own = typeof(CommandAttribute).Assembly;
            // the game's own load context: copies of the game loaded beside it hold their own commands
            foreach (Assembly assembly in System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(own).Assemblies)
            {
                // only code that can use the attribute holds commands
                if (assembly != own && Array.TrueForAll(assembly.GetReferencedAssemblies(), a => a.FullName != own.FullName))
                    continue;
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = Array.FindAll(e.Types, t => t != null);
                }
                foreach (Type type in types)
                {
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        var command = method.GetCustomAttribute<CommandAttribute>();
                        if (command == null)
                            continue;
                        bool takesArgs = method.GetParameters().Length == 1;
                        command.callback = args => method.Invoke(null, takesArgs ? new object[] { args } : null);
                        found[command.command.ToLowerInvariant()] = command;
                    }
                }
            }
            return found;
        }

        [Command("help", "lists the commands")]
        static void Help()
        {
            var text = new StringBuilder("Commands:");
            foreach (CommandAttribute command in Commands.Values)
                text.Append("\n  ").Append(command.command).Append(": ").Append(command.help);
            Log(text.ToString());
        }
    }
}
