using System;

/// <summary>
/// What unlocks a machine: a player level, keys, or both.
/// </summary>
[Serializable]
public class ThemeSpecificSettings
{
    public SlotMachineLobbyConfig _theme;
    public UnlockCondition _unlockCondition;
    public int _unlockLevel;

    public bool RequiresLevel()
    {
        return (_unlockCondition & UnlockCondition.Level) != 0;
    }

    public bool RequiresKeys()
    {
        return (_unlockCondition & UnlockCondition.KeyCount) != 0;
    }
}
