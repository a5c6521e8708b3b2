using UnityEngine;

/// <summary>
/// The layout of one kind of reel set: how many reels, the rows each shows and keeps above and
/// below, the symbol size and spacing, the ways-to-pay count, and the prefabs the machine view
/// builds from it. ReelsConfigData holds one per ReelsConfiguration.
/// </summary>
[System.Serializable]
public class ReelsConfig
{
    /// <summary>
    /// Named layouts: ConfigRxN is R rows on N reels; Default and Reels5_Rows3 are 3 rows on 5 reels.
    /// </summary>
    public enum ReelsConfiguration
    {
        Default,
        Config3x3,
        Config3x5,
        Config3x5_3D,
        Config4x5,
        Reels5_Rows3
    }

    [System.Serializable]
    public class Reel
    {
        public int _NumSymbolsVisible = 3;
        public int _ExtraSymbolsTop = 1;
        public int _ExtraSymbolsBot = 1;
        public float _CenterOffset;

        public int _NumTotalSymbols
        {
            get { return _ExtraSymbolsTop + _NumSymbolsVisible + _ExtraSymbolsBot; }
        }
    }

    /// <summary>
    /// Objects the machine puts beside its reels for this layout (frames, UI).
    /// </summary>
    [System.Serializable]
    public class SlotMachineExtras
    {
        public GameObject[] _objects;
    }

    public ReelsConfiguration _id;
    public Reel[] _Reels;
    public float _SymbolWidth = 100f;
    public float _SymbolHeight = 100f;
    public float _ReelPadding = 3f;
    public Vector3 _ReelsOffset;
    public ReelSymbol _SymbolPrefab;
    public ReelSpinMovementConfiguration[] _OverrideMovementConfigs;
    public SlotMachineExtras _SlotMachineExtras;

    public int _NumReels
    {
        get { return _Reels.Length; }
    }

    /// <summary>
    /// Ways to pay: every combination of one visible row per reel, e.g. 3^5 = 243.
    /// </summary>
    public int _WaysToPayLineCount
    {
        get
        {
            int ways = 1;
            for (int i = 0; i < _Reels.Length; i++)
            {
                ways *= _Reels[i]._NumSymbolsVisible;
            }
            return ways;
        }
    }
}
