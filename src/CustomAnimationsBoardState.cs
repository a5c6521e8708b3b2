/*
 * After each spin is post-processed, it rebuilds a grid with one column per reel and one slot per
 * visible row. The grid marks the cells that take part in a win: 0 for none, 1 for a winning cell,
 * and 2 for a three-of-a-kind scatter or wild. A new grid replaces the old one on every call, and
 * _state exposes it to be read from outside.
 */
using System;
using System.Collections.Generic;

public sealed class CustomAnimationsBoardState : CustomMechanics
{
    /// <summary>
    /// This is static, so every instance shares it and changes to it reach all of them.
    /// </summary>
    public static List<SymbolValue> _specialWinSymbols = new List<SymbolValue>
    {
        SymbolValue.Hi_Scatter,
        SymbolValue.Hi_Wild,
    };

    public int[][] _state { get; private set; }

    protected override void Init()
    {
        _model.OnPostProcessSpinResults += ModelOnPostProcessSpinResults;
    }
    
    public override void Unload()
    {
        _model.OnPostProcessSpinResults -= ModelOnPostProcessSpinResults;
    }
    
    private void ModelOnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary, SymbolSpriteData[][] board)
    {
        ReelsConfig config = _model._reelsConfig;
        // The grid is jagged because each reel sets its own count of visible symbols.
        _state = new int[config._NumReels][];
        for (int i = 0; i < config._NumReels; ++i)
        {
            int numVisible = config._Reels[i]._NumSymbolsVisible;
            _state[i] = new int[numVisible];
            for (int j = 0; j < numVisible; ++j)
            {
                _state[i][j] = 0;
            }
        }
        
        foreach (var res in results)
        {
            // Results without real positions use the parallel arrays _reelPositions and
            // _symbolPositions, read at the same index i.
            if (res._realSymbolPositions.Count == 0)
            {
                for (int i = 0; i < res._symbolPositions.Length; ++i)
                {
                    // A special symbol with a count of exactly 3 marks every listed position with
                    // 2.
                    if (_specialWinSymbols.Contains(res._symbol) && (res._count == 3))
                    {
                        _state[res._reelPositions[i]][res._symbolPositions[i]] = 2;
                    }

                    
                    // In-a-row matches mark only the first _count positions and never overwrite a
                    // 2. With a count of 3 over 5 positions, only indices 0 to 2 are set to 1.
                    if (_state[res._reelPositions[i]][res._symbolPositions[i]] != 2 && res._match == PaylineResultMatchType.InARow && i < res._count)
                    {
                        _state[res._reelPositions[i]][res._symbolPositions[i]] = 1;
                    }
                }
            }
            else
            {
                // Real positions set 1 with no check, so they can overwrite a 2 set by an earlier
                // result.
                foreach (var symPos in res._realSymbolPositions)
                {
                    _state[symPos._reel][symPos._position] = 1;
                }
            }
        }
    }
}
