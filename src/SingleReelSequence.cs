using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A single reel's sequence consists of many TimedReelSpinBlock, which are evaluated sequentially and wait for specific amounts of time before accessing each one - for example:
/// 
/// 0f -> Play reel spin 
/// 2f -> (2 seconds later) Play Cascade Animation
/// 0.5f -> (0.5 seconds later) Play Cascade Animation
/// 0f -> (no wait) Play Cascade Spin
/// 1f -> (1 second later, called DeclumpTime) Cut to outcome
/// 
/// The idea is that the _time variable determines how long the game should wait (after the previous block was played) until it plays this block.
/// 
/// </summary>
[System.Serializable]
public class SingleReelSequence : MonoBehaviour {
    [System.Serializable]
    public class TimedReelSpinBlock {
        public float _time;
        public bool _cut;
        public float _cutTime;
        public List<int> _reelPos = new List<int>();
        public string _reelPosString;
        public ReelSpinBlock _block;
        public ReelSpinConditionBlock[] _conditions;
        public ReelSpinSFX[] _sfx;
        public List<ReelSpinVFXConfiguration> _vfx;
        public SingleReelSequence _nestedSequence;
        public bool _nestedSequenceBool;

        public bool HasCut() {
            // A block counts as cut by its flag, a positive cut time, or a cut inside its spin
            // block.
            return _cut || (_cutTime > 0f || (_block != null && _block.HasCut()));
        }

        public void ClearBlock() {
            _time = 0;
            _cut = false;
            _cutTime = 0f;
            // Assigns a fresh list instead of null so later code can add positions directly.
            _reelPos = new List<int>();
            _block = null;
            _conditions = null;
            _sfx = null;
            _nestedSequence = null;
            _nestedSequenceBool = false;
        }

        /// <summary>
        /// Not reset by ClearBlock, so this flag survives a clear.
        /// </summary>
        public bool _cancelSpinIfOutcomeHereIsBetter;
    }
	
	public bool _multiSequence;

	public List<SingleReelSequence> _subSequences;
    
	public TimedReelSpinBlock[] _spinBlocks;

    public SingleReelSequence GetRandomSubSequence() {
        // Returns null for a non-multi sequence or an empty list, so callers must handle null.
        if (_multiSequence && _subSequences != null && _subSequences.Count > 0) {
            // Next's upper bound is exclusive, so the index stays within the list.
            return _subSequences[Brain.instance._rnd._rand.Next(0, _subSequences.Count)]; //Brain is an old class used for randomness.
        }
        return null;
    }

    public bool HasCut() {
        bool r = false;
        // Searches nested sequences depth-first; a sequence nested inside itself would recurse
        // without end.
        for (int i = 0, count = _spinBlocks.Length; i < count; ++i) {
            if (_spinBlocks[i].HasCut()) {
                return true;
            }

            if (_spinBlocks[i]._nestedSequence != null) {
                if (_spinBlocks[i]._nestedSequence.HasCut()) {
                    return true;
                }
            }
        }
        return r;
    }

    public bool HasMovement() {
        for (int i = 0; i < _spinBlocks.Length; ++i) {
            // && binds tighter than ||, so either a wait before the block or a positive time on
            // the block counts as movement.
            if(_spinBlocks[i]._time > 0f || _spinBlocks[i]._block != null && (_spinBlocks[i]._block._time > 0f)) {
                return true;
            }

            if (_spinBlocks[i]._nestedSequence != null) {
                if (_spinBlocks[i]._nestedSequence.HasMovement ()) {
                    return true;
                }
            }
        }
        return false;
    }

    public bool EndsWithCascadingSpin() {
        // Walks backwards so the last block with movement decides the result.
        for (int i = _spinBlocks.Length - 1; i >= 0; --i) {
            if (_spinBlocks[i]._nestedSequence != null) {
                // A trailing nested sequence decides only when it moves and ends cascading;
                // otherwise earlier blocks are checked.
                if(_spinBlocks[i]._nestedSequence.HasMovement() && _spinBlocks[i]._nestedSequence.EndsWithCascadingSpin()) {
                    return true;
                }
            }

            if(_spinBlocks[i]._block != null) {
                if(_spinBlocks[i]._block._time > 0f || _spinBlocks[i]._time > 0f) {
                    // Only blocks with a spin block are considered; the first moving one from the
                    // end returns whether it cascades.
                    return (_spinBlocks[i]._block._movement == ReelSpinMovement.Cascading);
                }
            }
        }

		// Reached only when no block with a spin block moves.
		Debug.LogError("NO MOVEMENT DAFUQ: "+this.gameObject.name);
        return false;
    }

    /// <summary>
    /// For a multi sequence, fills the _subSequences list with the nested sequences of the spin blocks.
    /// </summary>
    /// <returns>An empty string</returns>
    public string CheckReel() {
        if (_multiSequence) {
            // Rebuilds the list each call, so edits made to it by hand are replaced.
            _subSequences = new List<SingleReelSequence>();
			for(int i = 0, count = _spinBlocks.Length; i < count; ++i) {
                if (_spinBlocks[i] != null && _spinBlocks[i]._nestedSequence != null)
                {
                    _subSequences.Add(_spinBlocks[i]._nestedSequence);
                }
			}
		}
        string s = string.Empty;
        return s;
    }
}
