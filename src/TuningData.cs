using System.Collections.Generic;

/// <summary>
/// The game's tuning from the server (JSON, JsonFx: public fields by name): bonus amounts, the seed
/// of the server-related randomness, local notification texts, the daily wheel, mastery stars,
/// coin packages, promo and piggy bank skus with the piggy bank levels, and forced wins.
/// A null _gameSettingsThemeData leaves the game's own theme settings as they are.
/// </summary>
public class TuningData
{
    public float hourlyBase;
    public float hourlyReturningMultiplier = 1f;
    public float dailyBase;
    public float dailyReturningMultiplier = 1f;
    public int rng;

    public string[] localBonusChestNotifs = new string[0];
    public string[] localNotifs = new string[0];

    // lines "m1,m2,…" (prizes in dailyBase), "w1,w2,…" (weights), "level,multiplierLimit"
    public string _dailyWheelData;
    // "levelName,winAmount" pairs, one per star
    public string _masteryStarsData = string.Empty;
    public string _gameSettingsThemeData;

    // five numbers a coin package: type, base credits, percent bonus, dollar price, vip points
    public List<float> coinPurchaseData;
    public List<string> promoSkus = new List<string>();
    public bool highDollarSku;

    public List<string> _piggyBankSkus = new List<string>();
    // the piggy bank's level after each number of breaks; past the last, the last one
    public PiggyBankInfo[] _piggyBankInfo;

    // "type, count, spins" triples of forced wins
    public string forceResults = string.Empty;

    // the reel stops of each machine's spins, one string a spin, for when spins come from the server
    public PredefinedReelIndexes[] _predefinedReelIndexes;
}
