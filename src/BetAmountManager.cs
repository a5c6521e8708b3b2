using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The bets a player may choose (GameSettings._betAmounts): its first row is every bet of the game,
/// smallest first; each further row "level, count" opens the first count bets from that level on. A
/// theme's bet range override (GameSettings._betRangeOverrides) keeps only the bets at the listed
/// indexes and sets the theme's default bet.
/// </summary>
public class BetAmountManager : MonoBehaviour
{
    public static bool _betOverridesLoaded;

    private static double[] _allBets;
    private static List<double[]> _betsByLevel;
    private static Dictionary<string, BetRangeOverride> _overrides = new Dictionary<string, BetRangeOverride>();

    private void Awake()
    {
        LoadBetAmounts();
        SetUpBetOverrides();
    }

    private static void LoadBetAmounts()
    {
        List<double[]> rows = ExpManagerModel.ReadTable(GameSettings.instance._betAmounts);
        _allBets = rows.Count > 0 ? rows[0] : new double[0];
        _betsByLevel = rows.Count > 1 ? rows.GetRange(1, rows.Count - 1) : new List<double[]>();
    }

    public static void SetUpBetOverrides()
    {
        _overrides.Clear();
        foreach (BetRangeOverride betRange in GameSettings.instance._betRangeOverrides)
        {
            _overrides[betRange._theme] = betRange;
        }
        _betOverridesLoaded = true;
    }

    /// <summary>
    /// The theme's bets that the level has opened, smallest first; at least the theme's smallest.
    /// Null when the game has no bet table.
    /// </summary>
    public static double[] GetBetAmountsForLevelAndTheme(int level, string themeId)
    {
        if (_allBets == null)
        {
            LoadBetAmounts();
        }
        if (_allBets.Length == 0)
        {
            return null;
        }

        int open = _allBets.Length;
        foreach (double[] row in _betsByLevel)
        {
            if (row[0] <= level)
            {
                open = (int)row[1];
            }
        }

        List<int> indexes = ThemeBetIndexes(themeId);
        List<double> bets = new List<double>();
        foreach (int index in indexes)
        {
            if (index < open || bets.Count == 0)
            {
                bets.Add(_allBets[index]);
            }
        }
        return bets.ToArray();
    }

    /// <summary>
    /// The index of the bet among all the game's bets (of the largest one not above it).
    /// </summary>
    public static int GetUnfilteredBetAmountIndexForBet(double bet)
    {
        int index = 0;
        for (int i = 0; i < _allBets.Length && _allBets[i] <= bet; i++)
        {
            index = i;
        }
        return index;
    }

    public static int GetDefaultBetAmountIndex(string themeId)
    {
        BetRangeOverride betRange;
        return _overrides.TryGetValue(themeId, out betRange) ? betRange.defaultBetIndex : 0;
    }

    private static List<int> ThemeBetIndexes(string themeId)
    {
        List<int> indexes = new List<int>();
        BetRangeOverride betRange;
        if (_overrides.TryGetValue(themeId, out betRange) && !string.IsNullOrEmpty(betRange._betRange))
        {
            foreach (string part in betRange._betRange.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int index = int.Parse(part);
                if (index < _allBets.Length)
                {
                    indexes.Add(index);
                }
            }
        }
        else
        {
            for (int i = 0; i < _allBets.Length; i++)
            {
                indexes.Add(i);
            }
        }
        return indexes;
    }
}
