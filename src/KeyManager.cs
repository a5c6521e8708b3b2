using System;

/// <summary>
/// The player's keys (saved under "keys", GameConsts.START_KEYS for a new player) and the machines
/// they and the player's level unlock (PersistedData.unlockedMachines).
/// </summary>
public class KeyManager
{
    private const string KEYS_KEY = "keys";
    private const string KEY_UNLOCKS_KEY = "key_unlocks";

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
    /// Each machine bought with keys makes the next one cost a key more: 1, 2, 3, …
    /// </summary>
    public int NextMachineUnlockKeyCost(string themeId)
    {
        return 1 + GetInt(KEY_UNLOCKS_KEY);
    }

    /// <summary>
    /// Spends the keys the machine costs and unlocks it; false when the player has too few.
    /// </summary>
    public bool UnlockMachineWithKeys(string themeId)
    {
        int cost = NextMachineUnlockKeyCost(themeId);
        if (_keys < cost)
        {
            return false;
        }
        SetInt(KEYS_KEY, _keys - cost);
        SetInt(KEY_UNLOCKS_KEY, GetInt(KEY_UNLOCKS_KEY) + 1);
        FC.Debug.Log("KeyManager: " + cost + " key(s) spent, " + _keys + " left");
        UnlockMachine(themeId);
        DataPersister.instance.SaveData();
        return true;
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
