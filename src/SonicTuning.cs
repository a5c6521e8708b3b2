/*
 * A ScriptableObject of tuning values for the slot machine and its bonus game, reached through the
 * static instance. SonicBonusGame reads the bonus-game values to build rounds, prizes,
 * multipliers, timing and animal tiers. BonusGameRound supplies each round's prize counts,
 * transition coins and hit chance.
 */
using UnityEngine;

public class SonicTuning : ScriptableObject
{
    public bool _useTigerMechanicForAnimals = false;
    [Header("Slot Machine")]
    public float _animalBetMod = 1.0f;
    public double _defaultAnimalValue = 100;
    public float _captureAnimalChance = 0.5f;
    public int _animalsNeededForBonus = 3;
    public SymbolValue[] _animalSymbols;
    public bool _wildStacksEnabled = true;
    public bool _noRespinsOnWildStack = true;
    public int _totalLockedReelsAllowed = 2;
    public float _firstWildStackChance = 0.5f;
    public float _secondWildStackChance = 0.5f;
    public float _firstWildStackChanceFreeSpins = 0.5f;
    public float _secondWildStackChanceFreeSpins = 0.5f;
    public bool _useServerReelIndexes = true;

    [Header("Bonus Game")]
    public int _numRounds = 3;
    public float _sonicSpeedStart;
    public float _sonicAcceleration;
    public float _sonicSpeedRoundIncrease;
    /// <summary>
    /// A round whose drawn order puts a speed boost among this many first picks is redrawn. For
    /// example, with 2, the boost can be the third pick at the earliest.
    /// </summary>
    public int _minGoodPicksPerRound = 2;
    /// <summary>
    /// Indexed by the number of rounds whose speed boost hits. Counts past the end use the last
    /// entry.
    /// </summary>
    public int[] _multipliers = new int[] { 1, 2, 3, 5 };
    public float _endCountUpTime = 3.0f;
    public float _endPauseTime = 2.0f;
    /// <summary>
    /// Entry i is the factor for i + 1 saved animals, applied to the animal prize amount.
    /// </summary>
    public double[] _animalTiers = new double[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 };
    public float _animalPrizeMod = 1.0f;
    /// <summary>
    /// Scales the last bet into the value of one coin pick.
    /// </summary>
    public float _coinPrizeMod = 0.5f;
    /// <summary>
    /// Seconds between a hit and the next queued attack.
    /// </summary>
    public float _attackCooldown = 0.35f;
    public float _paytableModifier = 1.0f;
    public BonusGameRound[] _rounds;

    [Header("Machine tuning")]
    public float _ptaNormalWinsWithAnimals = 0;
    public float _ptaFreeSpinsWinsWithAnimals = 0;
    public float _ptaFreeSpinWinsWith5Animals = 0;
    public float _ptaFreeSpinWinsWith4Animals = 0;
    public float _ptaFreeSpinWinsWith3Animals = 0;
    public float _ptaFreeSpinWinsWith2Animals = 0;
    public float _ptaFreeSpinWinsWith1Animal = 0;
    public float _percentThrowAwayWins = 0;
    public float _percentThrowAwayBucket1 = 0;
    public float _percentThrowAwayBucket2 = 0;
    public float _percentThrowAwayBucket3 = 0;
    public float _percentThrowAwayBucket4 = 0;
    public float _percentThrowAwayBucket5 = 0;
    public float _percentThrowAwayBucket6 = 0;
    public float _percentThrowAwayMisses = 0;
    public float _percentThrowAway1Hits = 0;
    public float _percentThrowAway2Hits = 0;
    public float _percentThrowAway3Hits = 0;
    public float _percentThrowAwayAnyFreeSpins = 0;

    [System.Serializable]
    public class BonusPrize
    {
        public SonicBonusGame.PrizeType _type;
        public int _numPrizes;
    }

    [System.Serializable]
    public class BonusGameRound
    {
        public double _transitionCoinPrizes;
        public BonusPrize[] _prizes;
        public float _eggmanHitChance = 0.7f;

        public int GetPrizeWeight(SonicBonusGame.PrizeType type)
        {
            // The first entry of a matching type gives the weight. A type that is not listed gives
            // 0, which leaves it out of the round's bag.
            for(int i = 0; i < _prizes.Length; i++)
            {
                if(_prizes[i]._type == type)
                {
                    return _prizes[i]._numPrizes;
                }
            }

            return 0;
        }
    }

    [Header("Debug")]
    public bool _reelIndexLogging;

    public static SonicTuning instance;

    public static bool ReelIndexLogging()
    {
        // Returns false while no tuning instance is set.
        return instance != null && instance._reelIndexLogging;
    }
}
