using System.Collections.Generic;

/// <summary>
/// The winner bonus: tiers from GameSettings._winnerBonusData, one "goal, reward, spins" line each.
/// Within the tier's spins a win of goal times the bet earns reward times the bet (paid when the
/// player collects it on the reward screen) and moves the player to the next tier; when the spins
/// run out the count starts again. The tier, the spins and the reward waiting to be collected are
/// saved under "winner_bonus_level", "winner_bonus_spins" and "winner_bonus_reward".
/// </summary>
public static class WinnerBonusModel
{
    private const string LEVEL_KEY = "winner_bonus_level";
    private const string SPINS_KEY = "winner_bonus_spins";
    private const string REWARD_KEY = "winner_bonus_reward";

    private static List<WinnerBonusData> _tiers;

    private static List<WinnerBonusData> Tiers
    {
        get
        {
            if (_tiers == null)
            {
                _tiers = new List<WinnerBonusData>();
                foreach (double[] row in ExpManagerModel.ReadTable(GameSettings.instance._winnerBonusData))
                {
                    _tiers.Add(new WinnerBonusData { goal = row[0], reward = row[1], spins = (int)row[2] });
                }
            }
            return _tiers;
        }
    }

    private static bool Active
    {
        get { return GameSettings.instance._useWinnerBonus && Tiers.Count > 0; }
    }

    private static WinnerBonusData CurrentTier
    {
        get { return Tiers[System.Math.Min(Get(LEVEL_KEY), Tiers.Count - 1)]; }
    }

    /// <summary>
    /// Counts a paid spin.
    /// </summary>
    public static void IncreaseWinnerBonusSpins()
    {
        if (Active)
        {
            Set(SPINS_KEY, Get(SPINS_KEY) + 1);
        }
    }

    /// <summary>
    /// After each spin with its total win: a win reaching the goal pays the reward and levels the
    /// bonus up; otherwise, once the tier's spins are used, they start again.
    /// </summary>
    public static void UpdateWinnerBonus(double payout)
    {
        WinnerBonusView._gotLevelUp = false;
        if (!Active)
        {
            return;
        }

        WinnerBonusData tier = CurrentTier;
        double bet = SlotMachine.instance._model._lastBetAmount;
        if (bet > 0 && payout >= tier.goal * bet)
        {
            Set(REWARD_KEY, (int)(GetReward() + tier.reward * bet));
            WinnerBonusView._gotReward = true;
            LevelUpWinnerBonus();
            FC.Debug.LogFormat("WinnerBonusModel: won {0:N0} for a win of {1:N0}", tier.reward * bet, payout);
        }
        else if (Get(SPINS_KEY) >= tier.spins)
        {
            Set(SPINS_KEY, 0);
        }
    }

    /// <summary>
    /// The coins won and not collected yet.
    /// </summary>
    public static double GetReward()
    {
        return Get(REWARD_KEY);
    }

    public static void RewardCollected()
    {
        Brain.instance.GetGenericKeyValueCollection().Remove(REWARD_KEY);
    }

    /// <summary>
    /// Opens the reward screen when a reward waits to be collected.
    /// </summary>
    public static bool PotentiallyShowRewardScreen()
    {
        if (GetReward() <= 0)
        {
            return false;
        }
        UiManager.instance.ShowWinnerBonusRewardScreen();
        return true;
    }

    public static void LevelUpWinnerBonus()
    {
        Set(LEVEL_KEY, Get(LEVEL_KEY) + 1);
        Set(SPINS_KEY, 0);
        WinnerBonusView._gotLevelUp = true;
    }

    public static void SetWinnerBonusSpinsToOne()
    {
        Set(SPINS_KEY, System.Math.Max(CurrentTier.spins - 1, 0));
    }

    private static int Get(string key)
    {
        int value;
        Brain.instance.GetGenericKeyValueCollection().TryGetInt(key, out value);
        return value;
    }

    private static void Set(string key, int value)
    {
        Brain.instance.GetGenericKeyValueCollection().Set(key, value);
    }
}
