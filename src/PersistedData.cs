using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The player's saved data: one JSON object (JsonFx: public fields), written by DataPersister to the
/// save folder and to the server. Coins, level and experience are obscured in memory.
/// </summary>
public class PersistedData : PersistedDataSaveFile
{
    // identity and sessions
    public string guid;
    public int numSessions;
    public string appVersion;               // version of the app that last ran this save
    public int versionNumber;               // the server's version of this save (cloud sync)
    public int dataVersion;                 // migrations done on this save (DataPersister)
    public DateTime startedDate;
    public DateTime updateDate;

    // balance and progress
    public ObscuredDouble numCoins;
    public ObscuredInt xpLevel;
    public ObscuredDouble xpAmount;
    public HashSet<string> unlockedMachines = new HashSet<string>();
    public HashSet<int> completedObjectives;
    public bool masteryStarsShown;
    public Dictionary<string, double> highestWinForTheme;
    public GenericKeyValueCollection genericKeyValueCollection;

    // play counts
    public int numSpins;
    public int wins;
    public int bigWins;
    public int scatterMatches;
    public int bonusGamesPlayed;
    public DateTime oocDate;                // last time the player ran out of coins

    // hourly bonus and daily gift
    public DateTime bct;                    // when the next hourly bonus is ready
    public DateTime bcct;                   // when the last hourly bonus was collected
    public DateTime bcctd;                  // when the last daily gift was collected
    public DateTime lastDayPlayed;
    public int daysPlayedInARow;

    // options
    public bool music = true;
    public bool sounds = true;

    // purchases
    public int numPurchases;
    public int numPurchasesVerified;
    public double lifetimeUsdSpendVerified;
    public string lastSku;
    public DateTime lastPurchaseDate;
    public Dictionary<string, int> purchasedSkus;
    public HashSet<string> owedSkus;
    public List<string> iapReceipts = new List<string>();
    public int iapRIdx;
    public bool shady;

    // promos, gifts, piggy bank and jackpots
    public ConsecPromoInfo[] consecPromoInfo;
    public PromoAction[] passivePromoActions;
    public HashSet<string> claimedGifts = new HashSet<string>();
    public ObscuredDouble piggyBankTotal;
    public int piggyBankBreaks;
    public Dictionary<string, string> persistentJackpot;

    public bool IsMachineUnlocked(string themeId)
    {
        return unlockedMachines != null && unlockedMachines.Contains(themeId);
    }

    public void AddPassivePromoAction(PromoAction action)
    {
        List<PromoAction> list = passivePromoActions != null ? new List<PromoAction>(passivePromoActions) : new List<PromoAction>();
        list.Add(action);
        passivePromoActions = list.ToArray();
    }

    public override string GetGuid()
    {
        return guid;
    }

    public override string GetSaveInfo()
    {
        return string.Format("guid({0}) level({1}) coins({2}) sessions({3}) updated({4:u})", guid, (int)xpLevel, numCoins.ToString("N0"), numSessions, updateDate);
    }
}
