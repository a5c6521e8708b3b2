// Stand-in for CUDLR's CommandAttribute (CUDLR.CommandAttribute): marks a static method, taking no
// arguments or a string[] of them, as a command of the debug console, under a name with a help text.
using System;

namespace CUDLR
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class CommandAttribute : Attribute
    {
        public readonly string command;
        public readonly string help;
        internal Action<string[]> callback;

        public CommandAttribute(string command, string help)
        {
            this.command = command;
            this.help = help;
        }
    }
}
