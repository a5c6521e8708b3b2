using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using JsonFx.Json;
using UnityEngine;

public static class HelperMethods
{
    // Separators for string.Split with StringSplitOptions.RemoveEmptyEntries.
    public static readonly char[] SPLIT_NEWLINES = new char[] { '\r', '\n' };
    public static readonly char[] SPLIT_COMMA_OR_SPACE = new char[] { ',', ' ' };

    // Base bet of a theme that sets no minimum bet: the bet that prize values in theme data are
    // written for.
    private const float DEFAULT_BASE_BET = 100f;

    private static readonly string[] SHORT_NUMBER_SUFFIXES = new string[] { "K", "M", "B", "T" };

    public static string DeviceId
    {
        get { return SystemInfo.deviceUniqueIdentifier; }
    }

    public static string OperatingSystem
    {
        get { return SystemInfo.operatingSystem; }
    }

    /// <summary>
    /// The theme id of the loaded slot machine, or null in the lobby before one is loaded.
    /// </summary>
    public static string CurrentSlotMachineName
    {
        get { return SlotMachine.instance != null ? SlotMachine.instance._themeId : null; }
    }

    public static bool IsApplicationPlaying()
    {
        return Application.isPlaying;
    }

    /// <summary>
    /// False for a date that was never set (DateTime.MinValue, also after a time-zone shift).
    /// </summary>
    public static bool IsSet(this DateTime date)
    {
        return date.Year > 1;
    }

    /// <summary>
    /// Runs action after delay seconds of game time, on the Brain.
    /// </summary>
    public static void CallAfterDelay(Action action, float delay = 0f)
    {
        Brain.instance.StartCoroutine(Brain.instance.CallWithDelay(action, delay));
    }

    /// <summary>
    /// 950 stays 950; 1500 gives 1.5K, 2000000 gives 2M, 3250000000 gives 3.2B (rounded down to one
    /// decimal).
    /// </summary>
    public static string ConvertToShortNumberNotation(double value)
    {
        if (Math.Abs(value) < 1000)
        {
            return value.ToString("N0");
        }

        int suffix = -1;
        while (Math.Abs(value) >= 1000 && suffix < SHORT_NUMBER_SUFFIXES.Length - 1)
        {
            value /= 1000;
            suffix++;
        }

        value = Math.Truncate(value * 10) / 10;
        return value.ToString("0.#") + SHORT_NUMBER_SUFFIXES[suffix];
    }

    /// <summary>
    /// Rank with its English ending: 1st, 2nd, 3rd, 4th, 11th, 12th, 13th, 21st. With superscript the
    /// ending is raised (TextMesh Pro tag).
    /// </summary>
    public static string GetEndedRank(long rank, bool superscript)
    {
        string ending = "th";
        if (rank % 100 < 11 || rank % 100 > 13)
        {
            switch (rank % 10)
            {
                case 1: ending = "st"; break;
                case 2: ending = "nd"; break;
                case 3: ending = "rd"; break;
            }
        }

        return superscript ? string.Format("{0}<sup>{1}</sup>", rank, ending) : rank + ending;
    }

    /// <summary>
    /// a mod n, never negative: Mod(-1, 5) is 4.
    /// </summary>
    public static int Mod(int a, int n)
    {
        int r = a % n;
        return r < 0 ? r + n : r;
    }

    public static void ChangeLayer(GameObject go, string layerName, bool recursive = false)
    {
        int layer = LayerMask.NameToLayer(layerName);
        if (layer < 0)
        {
            FC.Debug.LogError("HelperMethods.ChangeLayer: no layer named " + layerName);
            return;
        }

        ChangeLayer(go, layer, recursive);
    }

    public static void ChangeLayer(GameObject go, int layer, bool recursive = false)
    {
        go.layer = layer;
        if (recursive)
        {
            Transform t = go.transform;
            for (int i = 0; i < t.childCount; i++)
            {
                ChangeLayer(t.GetChild(i).gameObject, layer, true);
            }
        }
    }

    public static void ChangeLayersRecursively(Transform t, string layerName)
    {
        ChangeLayer(t.gameObject, layerName, true);
    }

    /// <summary>
    /// The object read from json, or the default (null) when the json does not parse.
    /// </summary>
    public static T ParseJson<T>(string json)
    {
        try
        {
            return JsonReader.Deserialize<T>(json);
        }
        catch (Exception e)
        {
            FC.Debug.LogError(string.Format("ParseJson<{0}> failed: {1}", typeof(T).Name, e.Message));
            return default(T);
        }
    }

    public static string WriteJson<T>(T value)
    {
        return JsonWriter.Serialize(value);
    }

    public static bool TryParseEnum<T>(string text, out T value, bool ignoreCase) where T : struct
    {
        return Enum.TryParse<T>(text, ignoreCase, out value);
    }

    public static T ParseEnum<T>(string text, bool ignoreCase) where T : struct
    {
        return (T)Enum.Parse(typeof(T), text, ignoreCase);
    }

    public static string GetStringUtf8(byte[] bytes, int index, int count)
    {
        return Encoding.UTF8.GetString(bytes, index, count);
    }

    /// <summary>
    /// The 12-character checksum of a json message (SimpleHash of its UTF-8 bytes).
    /// </summary>
    public static string GetValidatingMessageHash(string json)
    {
        return SimpleHash.Hash(Encoding.UTF8.GetBytes(json));
    }

    /// <summary>
    /// The bet that a theme's prize values are written for: its minimum bet when it sets one.
    /// </summary>
    public static float GetBaseBet(SlotMachineThemeConfig config)
    {
        return config._useMinBet ? config._minBet : DEFAULT_BASE_BET;
    }

    /// <summary>
    /// The machine the player was last in; else, of the unlocked machines, the one that unlocks at
    /// the highest level; else the first machine of the lobby.
    /// </summary>
    public static string GetLastMachineOrHighestPlayable()
    {
        PersistedDataLog log = PersistedDataLog.GetLog();
        if (log != null && log.lastSlotMachine.IsNotEmpty())
        {
            return log.lastSlotMachine;
        }

        GameSettings settings = GameSettings.instance;
        PersistedData data = DataPersister.instance._data;
        SlotMachineLobbyConfig[] themes = settings._themes;
        string best = themes.Length > 0 ? themes[0]._id : string.Empty;
        int bestLevel = -1;
        for (int i = 0; i < themes.Length; i++)
        {
            if (!data.IsMachineUnlocked(themes[i]._id))
            {
                continue;
            }

            ThemeSpecificSettings themeSettings = settings.GetThemeSettings(themes[i]._id);
            int level = themeSettings != null ? themeSettings._unlockLevel : 0;
            if (level > bestLevel)
            {
                best = themes[i]._id;
                bestLevel = level;
            }
        }

        return best;
    }

    /// <summary>
    /// Once the game runs with the player's guid, the device registers for push notifications; the
    /// push token then goes to the server with the guid (DeviceNotifs).
    /// </summary>
    public static void LaunchedGameAndGuidHasBeenSet(string guid)
    {
        FC.Debug.Log("LaunchedGameAndGuidHasBeenSet: " + guid);
        DeviceNotifs.RegisterForPushNotifications();
    }

    /// <summary>
    /// The value of key when it is there and of type T, else the default (null).
    /// </summary>
    public static T SafeGet<T>(this Dictionary<string, object> dict, string key)
    {
        object value;
        if (dict != null && dict.TryGetValue(key, out value) && value is T)
        {
            return (T)value;
        }

        return default(T);
    }

    public static void Map<T>(this IEnumerable<T> items, Action<T> action)
    {
        foreach (T item in items)
        {
            action(item);
        }
    }
}
