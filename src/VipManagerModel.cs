using System;
using System.Globalization;

/// <summary>
/// The player's VIP points (saved under "vip_points") and the VIP level they reach, with each
/// level's benefits, from the game's VIP table (GameSettings._vipData).
/// </summary>
public class VipManagerModel
{
    private const string POINTS_KEY = "vip_points";

    public class AddPointsResult
    {
        public float _points;
    }

    /// <summary>
    /// Fires when points raise the level, with the number of levels gained.
    /// </summary>
    public event Action<int> _onVipLevelUp;

    private Brain _brain;
    private bool _levelUpNotShown;

    public VipManagerModel(Brain brain)
    {
        _brain = brain;
        _brain._vipManagerModel = this;
    }

    private VipDebugOverrideData.Level[] _levels
    {
        get
        {
            VipDebugOverrideData data = GameSettings.instance._vipData;
            return data != null && data._levels != null ? data._levels : new VipDebugOverrideData.Level[0];
        }
    }

    public DateTime _now
    {
        get { return ServerTimeManager.instance.GetServerTimeUtcNow(); }
    }

    /// <summary>
    /// Every machine is open (a setting of the game).
    /// </summary>
    public bool AllThemesUnlocked
    {
        get { return GameSettings.instance._allThemesUnlocked; }
    }

    public bool IsVipSupported()
    {
        return _levels.Length > 0;
    }

    public float GetTotalPoints()
    {
        string text;
        float points;
        if (_brain.GetGenericKeyValueCollection().TryGetValue(POINTS_KEY, out text) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out points))
        {
            return points;
        }
        return 0f;
    }

    public int GetMaxLevel()
    {
        return Math.Max(_levels.Length - 1, 0);
    }

    public int GetLevelForPoints(int points)
    {
        int level = 0;
        for (int i = 0; i < _levels.Length; i++)
        {
            if (points >= _levels[i]._points)
            {
                level = i;
            }
        }
        return level;
    }

    public int GetCurrentLevel()
    {
        return GetLevelForPoints((int)GetTotalPoints());
    }

    /// <summary>
    /// The total points that reach level.
    /// </summary>
    public int GetTotalPointsFromAllPreviousLevels(int level)
    {
        return IsVipSupported() ? Level(level)._points : 0;
    }

    /// <summary>
    /// The points from level to the next (0 at the top level).
    /// </summary>
    public int GetPointsForNextLevel(int level)
    {
        return level >= GetMaxLevel() ? 0 : Level(level + 1)._points - Level(level)._points;
    }

    public int GetPointsForNextLevel()
    {
        return GetPointsForNextLevel(GetCurrentLevel());
    }

    /// <summary>
    /// The points the player has within the current level.
    /// </summary>
    public int GetCurrentPointsForLevel()
    {
        return (int)GetTotalPoints() - GetTotalPointsFromAllPreviousLevels(GetCurrentLevel());
    }

    public string GetNameForVipLevel(int level)
    {
        return IsVipSupported() ? Level(level)._name : string.Empty;
    }

    public string GetCurrentVipLevelName()
    {
        return GetNameForVipLevel(GetCurrentLevel());
    }

    public float GetCoinPackageMultiplierForVipLevel(int level)
    {
        return IsVipSupported() ? Level(level)._coinPackageMultiplier : 0f;
    }

    public float GetCurrentCoinPackageMultiplier()
    {
        return GetCoinPackageMultiplierForVipLevel(GetCurrentLevel());
    }

    public float GetVipPointMultiplierForVipLevel(int level)
    {
        return IsVipSupported() ? Level(level)._vipPointMultiplier : 1f;
    }

    public float GetCurrentVipPointMultiplier()
    {
        return GetVipPointMultiplierForVipLevel(GetCurrentLevel());
    }

    public float GetDailyGiftMultiplierForVipLevel(int level)
    {
        return IsVipSupported() ? Level(level)._dailyGiftMultiplier : 1f;
    }

    public float GetCurrentDailyGiftMultiplier()
    {
        return GetDailyGiftMultiplierForVipLevel(GetCurrentLevel());
    }

    public float GetXpMultiplierForVipLevel(int level)
    {
        return IsVipSupported() ? Level(level)._xpMultiplier : 1f;
    }

    public int GetBonusKeysForVipLevel(int level)
    {
        return IsVipSupported() ? Level(level)._bonusKeys : 0;
    }

    public bool GetVipServiceForVipLevel(int level)
    {
        return IsVipSupported() && Level(level)._vipService;
    }

    /// <summary>
    /// Adds points times the level's VIP point multiplier; forceAdd adds them even where VIP is not
    /// supported.
    /// </summary>
    public AddPointsResult AddPointsAndApplyMult(float points, TrackingEventSub2 source, DateTime time, bool forceAdd = false)
    {
        if (!IsVipSupported() && !forceAdd)
        {
            return new AddPointsResult();
        }
        return AddPointsNoMult(points * GetCurrentVipPointMultiplier(), source, time);
    }

    /// <summary>
    /// Adds points as they are. A level gained gives the new level's bonus keys, tells the listeners
    /// and is shown by ConditionallyShowVipSyncPopUp.
    /// </summary>
    public AddPointsResult AddPointsNoMult(float points, TrackingEventSub2 source, DateTime time, bool trackIndividually = false)
    {
        int oldLevel = GetCurrentLevel();
        _brain.GetGenericKeyValueCollection().Set(POINTS_KEY, GetTotalPoints() + points);
        int newLevel = GetCurrentLevel();

        if (trackIndividually)
        {
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.vip) { sub1 = TrackingEventSub1.vip_points, sub2 = source, val = points, cnt = 1 }, true);
        }

        if (newLevel > oldLevel)
        {
            FC.Debug.LogFormat("VipManagerModel: VIP level {0} -> {1} at {2:u}", oldLevel, newLevel, time);
            for (int level = oldLevel + 1; level <= newLevel; level++)
            {
                _brain._keyManager.AddKeys(GetBonusKeysForVipLevel(level), false);
            }
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.vip, TrackingEventType.vip_level_up) { sub2 = source, val = newLevel, cnt = 1 }, true);
            _levelUpNotShown = true;
            if (_onVipLevelUp != null)
            {
                _onVipLevelUp(newLevel - oldLevel);
            }
        }

        DataPersister.instance.SaveData();
        return new AddPointsResult { _points = points };
    }

    /// <summary>
    /// Opens the VIP window when a level was gained since it was last shown; true when it opens.
    /// </summary>
    public bool ConditionallyShowVipSyncPopUp()
    {
        if (!_levelUpNotShown || UiManager.instance == null)
        {
            return false;
        }
        _levelUpNotShown = false;
        UiManager.instance.ShowVIPMainWindow();
        return true;
    }

    private VipDebugOverrideData.Level Level(int level)
    {
        return _levels[Math.Max(0, Math.Min(level, _levels.Length - 1))];
    }
}
