/*
 * Flags for unlock requirements; level and key count can combine.
 */
using System;

[Flags]
public enum UnlockCondition
{
    Level = 1,
    KeyCount = 2
}
