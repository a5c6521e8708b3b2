/*
 * Pairs a command attribute with the argument strings to run it with.
 */
using UnityEngine;

namespace CUDLR
{
    internal struct QueuedCommand
    {
        public CommandAttribute command;
        public string[] args;
    }
}
