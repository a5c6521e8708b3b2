using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's experience and level (PersistedData.xpAmount within the level, and xpLevel). Bets
/// earn experience; once it reaches the level's requirement (GameSettings._xpLevels) the level goes
/// up when the machine is ready for it (CheckForLevelUp). The experience bar registers itself as
/// _view.
/// </summary>
public class ExpManagerModel
{
    public event Action<int> _onLevelIncreased;

    public ExpManager _view;

    private Brain _brain;
    // Rows "level, experience to the next level" and "from level, experience per coin bet".
    private List<double[]> _levels;
    private List<double[]> _xpPerBet;

    public ExpManagerModel(Brain brain)
    {
        _brain = brain;
        _brain._xp = this;
        _levels = ReadTable(GameSettings.instance._xpLevels);
        _xpPerBet = ReadTable(GameSettings.instance._xpPerBet);
    }

    private PersistedData _data
    {
        get { return DataPersister.instance != null ? DataPersister.instance._data : null; }
    }

    public int _expLevel
    {
        get { return (int)_data.xpLevel; }
    }

    public double _expAmount
    {
        get { return (double)_data.xpAmount; }
    }

    public bool PersistedDataLoaded()
    {
        return _data != null;
    }

    /// <summary>
    /// The experience that takes a player from level to the next; past the table, its last row.
    /// </summary>
    public double GetExpForLevel(int level)
    {
        return Lookup(_levels, level, 1000d);
    }

    /// <summary>
    /// Adds the experience a bet earns: its coins times the experience per coin of the player's
    /// level (or the theme's own rate), times multiplier and the VIP level's experience multiplier.
    /// Returns the experience added.
    /// </summary>
    public double AddExperienceFromBetAmount(double betAmount, int multiplier)
    {
        SlotMachineThemeConfig theme = _brain._slotMachineModel != null ? _brain._slotMachineModel._themeConfig : null;
        double perCoin = theme != null && theme._useCustomExperienceFromBet ? theme._customExperienceFromBet : Lookup(_xpPerBet, _expLevel, 1d);
        VipManagerModel vip = _brain._vipManagerModel;
        double vipMultiplier = vip != null ? vip.GetXpMultiplierForVipLevel(vip.GetCurrentLevel()) : 1d;
        double xp = betAmount * perCoin * multiplier * vipMultiplier;
        AddExperienceRaw(xp, false);
        return xp;
    }

    /// <summary>
    /// Adds experience as it is; with toView the bar shows it too.
    /// </summary>
    public void AddExperienceRaw(double xp, bool toView)
    {
        _data.xpAmount += xp;
        if (toView && _view != null)
        {
            _view.AddExperienceToView(xp);
        }
    }

    public bool WillLevelUp()
    {
        return _expAmount >= GetExpForLevel(_expLevel);
    }

    /// <summary>
    /// Takes every level the experience has earned, telling the listeners of each; true when done.
    /// </summary>
    public bool CheckForLevelUp()
    {
        while (WillLevelUp())
        {
            _data.xpAmount -= GetExpForLevel(_expLevel);
            IncrementLevel(false);
        }
        return true;
    }

    /// <summary>
    /// Goes up one level (the admin panel's button: the experience of the level is dropped).
    /// </summary>
    public void IncrementLevel()
    {
        IncrementLevel(true);
    }

    private void IncrementLevel(bool resetExperience)
    {
        if (resetExperience)
        {
            _data.xpAmount = 0;
        }
        _data.xpLevel = _expLevel + 1;
        FC.Debug.Log("ExpManagerModel: level up to " + _expLevel);
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.play, TrackingEventType.level_up) { val = _expLevel, cnt = 1 }, true);
        if (_onLevelIncreased != null)
        {
            _onLevelIncreased(_expLevel);
        }
        _brain.SaveSoon();
    }

    /// <summary>
    /// The value of the last row whose first number is at most level.
    /// </summary>
    private static double Lookup(List<double[]> table, int level, double fallback)
    {
        double value = fallback;
        for (int i = 0; i < table.Count; i++)
        {
            if (table[i][0] <= level)
            {
                value = table[i][1];
            }
        }
        return value;
    }

    /// <summary>
    /// Rows of numbers from a text asset: one row a line, numbers split by commas or spaces, '#'
    /// starts a comment line.
    /// </summary>
    public static List<double[]> ReadTable(TextAsset asset)
    {
        List<double[]> rows = new List<double[]>();
        if (asset == null)
        {
            return rows;
        }
        foreach (string raw in asset.text.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries))
        {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            string[] parts = line.Split(HelperMethods.SPLIT_COMMA_OR_SPACE, StringSplitOptions.RemoveEmptyEntries);
            rows.Add(Array.ConvertAll(parts, p => double.Parse(p, System.Globalization.CultureInfo.InvariantCulture)));
        }
        return rows;
    }
}
