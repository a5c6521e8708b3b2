using System;

/// <summary>
/// VIP levels written into the game's settings (GameSettings._vipData) to stand in for the server's
/// VIP table when testing: each level's name, the total points that reach it and its benefits.
/// </summary>
[Serializable]
public class VipDebugOverrideData
{
    [Serializable]
    public class Level
    {
        public string _name;
        public int _points;
        public float _coinPackageMultiplier;
        public float _vipPointMultiplier;
        public float _dailyGiftMultiplier;
        public float _xpMultiplier;
        public int _bonusKeys;
        public bool _vipService;
    }

    public Level[] _levels;
}
