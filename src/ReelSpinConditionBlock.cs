/*
 * Holds an inspector-edited array of conditions on symbols, reels, free spins, win type and
 * chance, plus block-level _negate and _or flags.
 */
using UnityEngine;

[System.Serializable]
public class ReelSpinConditionBlock : MonoBehaviour
{
    [System.Serializable]
    public class ReelSpinCondition
    {
        // Symbols
        [Header("Symbols required")]
        public SymbolValue[] _values;
        /// <summary>
        /// _min and _max are plain counts with no range checks here; Reset sets both to 0.
        /// </summary>
        public int _min;
        public int _max;

        // Reel
        [Header("Reel Options")]
        public bool _anyReel;
        public bool _thisReel;
        public int[] _reelIds;
        public bool _reelsStopAtSamePlace;

        // Logic
        [Header("Logic options")]
        public bool _negate;

        // Misc
        [Header("Misc")]
        public ReelSpinFreeSpinEnum _freeSpinLogic;
        public ReelSpinWinTypeEnum _winType;
        public bool _willFeatureAnticipate;
        public float _percentChance;
        public int _numSpinsTriggerScatter;
        public int _numSpinsTriggerScatterDuringFreeSpins;

        // Outcomes that occur mid-block can cause us to have to reset
        public bool _cancelSpinBasedOnMidSpinOutcomes;
        public bool _cancelSpinHardcore;

        /// <summary>
        /// Returns the fields to their defaults, with both enums back to DontCare.
        /// _willFeatureAnticipate, _cancelSpinBasedOnMidSpinOutcomes and _cancelSpinHardcore are
        /// left as they were, so a reused condition keeps them.
        /// </summary>
        public void Reset()
        {
            _values = null;
            _min = 0;
            _max = 0;
            _anyReel = false;
            _thisReel = false;
            _reelIds = null;
            _reelsStopAtSamePlace = false;
            _negate = false;
            _freeSpinLogic = ReelSpinFreeSpinEnum.DontCare;
            _winType = ReelSpinWinTypeEnum.DontCare;
            _percentChance = 0f;
            _numSpinsTriggerScatter = 0;
            _numSpinsTriggerScatterDuringFreeSpins = 0;
        }
    }

    public ReelSpinCondition[] _conditions;

    // Logic
    [Header("Logic options")]
    public bool _negate;
    public bool _or;
}
