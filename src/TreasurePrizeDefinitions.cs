using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The prizes of the game's levels, read at start from GameSettings._levelUpPrizes: one row
/// "from level, coins, keys" for each band of levels.
/// </summary>
public class TreasurePrizeDefinitions : MonoBehaviour
{
    public class LevelUpPrize
    {
        public int _level;
        public double _coins;
        public int _keys;
    }

    private List<LevelUpPrize> _levelUpPrizes = new List<LevelUpPrize>();

    public void LoadPrizes()
    {
        _levelUpPrizes.Clear();
        foreach (double[] row in ExpManagerModel.ReadTable(GameSettings.instance._levelUpPrizes))
        {
            _levelUpPrizes.Add(new LevelUpPrize { _level = (int)row[0], _coins = row[1], _keys = row.Length > 2 ? (int)row[2] : 0 });
        }
        FC.Debug.Log("TreasurePrizeDefinitions: " + _levelUpPrizes.Count + " level-up prize bands");
    }

    /// <summary>
    /// The prize for reaching level: its band's row, or null below the first band.
    /// </summary>
    public LevelUpPrize GetLevelUpPrize(int level)
    {
        LevelUpPrize prize = null;
        foreach (LevelUpPrize band in _levelUpPrizes)
        {
            if (band._level <= level)
            {
                prize = band;
            }
        }
        return prize;
    }
}
