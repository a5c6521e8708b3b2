/*
 * During free spins, from the second free spin on, picks a weighted entry after the final board is
 * generated. Each reel in that entry is forced to _forcedReelPos and locked in the symbol
 * collection manager. Entry weights become cumulative half-open ranges. Before each pick,
 * candidates are cut to entries whose reels include all currently locked reels, so the locked set
 * can only grow, and the picked entry is removed. Once free spins are over, the next board
 * generation calls Reset, which clears the locks and rebuilds the list from the full map.
 */
using FC;
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public sealed class CustomStickyWildsFreeSpins : CustomMechanics
{
    [Serializable]
    public class Weights
    {
        public int weight;
        public int[] reels;
        int min;
        int max;

        public void Setup(int minCount, int maxCount)
        {
            min = minCount;
            max = maxCount;
        }

        /// <summary>
        /// Half-open range: after Setup(10, 25), values 10 to 24 match.
        /// </summary>
        public bool Contains(long num)
        {
            return num >= min && num < max;
        }
    }
    public int _forcedReelPos = 0;
	public Weights[] _weightsMap;

	[Range(0, 1)]
	public float _noChangeMod;
	/// <summary>
	/// From this spin count on, the first entry's weight is scaled by _noChangeMod; for example, a
	/// weight of 40 with 0.25 becomes 10.
	/// </summary>
	public int _noChangeSpin;

	List<Weights> _weightList;
	int[] _lockedReels;
	SymbolCollectionManagerModel _scmm;
	bool _triggered;
	int _maxWeight;

    protected override void Init()
	{
		_scmm = _model._symbolCollectionManagerModel;

        _weightList = new List<Weights>();
		_lockedReels = new int[0];

		BuildWeightsList(_weightsMap);

        _model.OnAfterFinalBoardGeneration += OnAfterFinalBoardGeneration;
		_model.OnBeforeFinalBoardGeneration += OnBeforeFinalBoardGeneration;
	}

	/// <summary>
	/// Weights 50, 30, 20 give ranges [0,50), [50,80), [80,100) and _maxWeight 100. Setup changes
	/// the Weights objects themselves, and these are the same objects held in _weightsMap.
	/// </summary>
	void BuildWeightsList(Weights[] list, int spin = 0)
	{
		_weightList.Clear();
		int w = 0;

		for ( int i = 0, iMax = list.Length; i < iMax; i++ )
		{
			Weights weights = list[i];
			int weight = weights.weight;

			// When called from Init or Reset, spin is 0, so the first entry is scaled there only
			// if _noChangeSpin is 0 or less.
			if ( i == 0 && spin >= _noChangeSpin )
			{
				weight = (int)Mathf.RoundToInt( _noChangeMod * weight );
			}

			_maxWeight = w + weight;
			weights.Setup( w, _maxWeight );
			_weightList.Add( weights );
			w = _maxWeight;
		}
	}

	void OnBeforeFinalBoardGeneration()
	{
		if ( _triggered && !_model._isFreeSpinningOrWonFreeSpins)
		{
			Reset();
		}
	}

	public override void Unload()
	{
        _model.OnAfterFinalBoardGeneration -= OnAfterFinalBoardGeneration;
		_model.OnBeforeFinalBoardGeneration -= OnBeforeFinalBoardGeneration;

		// Unlock reels for next time
		for ( int i = 0, iMax = _scmm._lockedReels.Length; i < iMax; ++i) {
			_scmm._lockedReels[i] = false;
		}
    }

    void OnAfterFinalBoardGeneration()
	{
		if (_model._isFreeSpinningOrWonFreeSpins)
		{
		    if (_model._freeSpinCnt > 1)
		    {
                _triggered = true;

                // Starting at 1 keeps entry 0 in every case. Any other entry is dropped unless its
                // reels include every locked reel, which is when the intersection is as long as
                // _lockedReels.
                for ( int i = 1; i < _weightList.Count; i++)
                {
                    if ( _lockedReels.Intersect( _weightList[i].reels ).ToArray().Length != _lockedReels.Length )
                    {
                        _weightList.RemoveAt( i );
                        i--;
                    }
                }

                BuildWeightsList( _weightList.ToArray(), _model._freeSpinCnt );
                // The int overload excludes the maximum, so posWeight lies in [0, _maxWeight).
                int posWeight = UnityEngine.Random.Range( 0, _maxWeight );
                // Entry 0 is the fallback, and the search below starts at 1, so it is never
                // removed. If posWeight falls in its range, the list is left unchanged.
                Weights newWeight = _weightList[0];

                for ( int i = 1, iMax = _weightList.Count; i < iMax; i++)
                {
                    if ( _weightList[i].Contains( posWeight ) )
                    {
                        newWeight = _weightList[i];
                        _weightList.RemoveAt( i );
                        break;
                    }
                }

                // This set becomes the filter applied on the next free spin.
                _lockedReels = newWeight.reels;

                for ( int i = 0, iMax = _lockedReels.Length; i < iMax; ++i)
                {
                    _scmm.SetReelPositionAndGenerateFinalBoardSymbols( _lockedReels[i], _forcedReelPos );
                    // Indexed by reel number, so every reel index in the weights map must be less
                    // than the manager's lock array length.
                    _scmm._lockedReels[_lockedReels[i]] = true;
                }
		    }
		}
	}

	/// <summary>
	/// Clears the lock flags, refreshes the reel view to match, and rebuilds the ranges from the
	/// full serialized map.
	/// </summary>
	void Reset()
	{
		_triggered = false;
		_lockedReels = new int[0];
		for (int i = 0, iMax = _scmm._lockedReels.Length; i < iMax; ++i) {
			_scmm._lockedReels[i] = false;
		}
		ReelManagerView.instance.UpdateReelLocks();
		BuildWeightsList( _weightsMap );
	}
}
