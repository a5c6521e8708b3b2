using System;

/// <summary>
/// The player's keys (saved under "keys", GameConsts.START_KEYS for a new player) and the machines
/// a new player starts with and the player's level unlocks (PersistedData.unlockedMachines).
/// </summary>
public class KeyManager
{
    private const string KEYS_KEY = "keys";

    /// <summary>
    /// Fires on each machine unlocked, with the number of machines unlocked beyond the first.
    /// </summary>
    public static event Action<int> OnMachineUnlock;

    private Brain _brain;

    public KeyManager(Brain brain)
    {
        _brain = brain;
        _brain._keyManager = this;
        if (!_brain.GetGenericKeyValueCollection().ContainsKey(KEYS_KEY))
        {
            SetInt(KEYS_KEY, _brain._gameConsts.START_KEYS);
            foreach (string themeId in _brain._gameConsts.INITIAL_THEMES)
            {
                UnlockMachine(themeId);
            }
        }
        UnlockThemesOnLevelUp();
    }

    public int _keys
    {
        get { return GetInt(KEYS_KEY); }
    }

    public void AddKeys(int amount, bool save)
    {
        SetInt(KEYS_KEY, _keys + amount);
        if (save)
        {
            DataPersister.instance.SaveData();
        }
    }

    public void ResetKeys()
    {
        SetInt(KEYS_KEY, 0);
        DataPersister.instance.SaveData();
    }

    /// <summary>
    /// A locked machine costs one key.
    /// </summary>
    public int NextMachineUnlockKeyCost(string themeId)
    {
        return 1;
    }

    /// <summary>
    /// Unlocks the machines the player's level opens: all of them when the game unlocks every
    /// machine, those with no unlock settings, and, when machines unlock by level, those whose level
    /// the player has reached and that need no keys.
    /// </summary>
    public void UnlockThemesOnLevelUp()
    {
        GameSettings settings = GameSettings.instance;
        int level = (int)_brain._pd.xpLevel;
        foreach (SlotMachineLobbyConfig theme in settings._themes)
        {
            ThemeSpecificSettings themeSettings = settings.GetThemeSettings(theme._id);
            bool open = settings._allThemesUnlocked || themeSettings == null
                || (settings._unlockThemesByLevel && !themeSettings.RequiresKeys() && (!themeSettings.RequiresLevel() || level >= themeSettings._unlockLevel));
            if (open)
            {
                UnlockMachine(theme._id);
            }
        }
    }

    private void UnlockMachine(string themeId)
    {
        if (_brain._pd.unlockedMachines.Add(themeId))
        {
            FC.Debug.Log("KeyManager: unlocked " + themeId);
            if (OnMachineUnlock != null)
            {
                OnMachineUnlock(_brain._pd.unlockedMachines.Count - 1);
            }
        }
    }

    private int GetInt(string key)
    {
        int value;
        _brain.GetGenericKeyValueCollection().TryGetInt(key, out value);
        return value;
    }

    private void SetInt(string key, int value)
    {
        _brain.GetGenericKeyValueCollection().Set(key, value);
    }
}
