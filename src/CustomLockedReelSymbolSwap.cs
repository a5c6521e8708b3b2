/*
 * Turns whole reels into the replacement symbol. During board generation it may pick a reel
 * holding a swappable symbol, then fills that reel and every already locked reel with the
 * replacement. After results are evaluated, the first fully replaced reel that is not yet locked
 * is recorded in the spin summary and may grant a special spin. At the end of the spin that reel
 * becomes locked, while a spin with no new reel clears every lock and sets _doneRespinning. The
 * reel is chosen at random using SonicTuning chances, or from the predefined reel index script
 * when that is in use.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class CustomLockedReelSymbolSwap : CustomMechanics
{
    public static readonly string MECHANIC_DATA_KEY = "newlyLocked";
    /// <summary>
    /// Holds the same key as MECHANIC_DATA_KEY; this constant is what the summary reads and writes
    /// here.
    /// </summary>
    private const string _mechanicDataKey = "newlyLocked";

    /// <summary>
    /// Symbols whose presence on an unlocked reel lets that reel be chosen for locking.
    /// </summary>
    public SymbolValue[] _symbolsToSwap;
    public SymbolValue _symbolToSwapTo;

    /// <summary>
    /// Reel and row chosen for the swap in the current board, or -1 when none; reset on each
    /// generation while wild stacks are enabled.
    /// </summary>
    public int _swapReel { get; private set; }
    public int _swapSymbol {get; private set; }
    /// <summary>
    /// Set once a spin ends without a newly locked reel; cleared at each generation while wild
    /// stacks are enabled.
    /// </summary>
    public bool _doneRespinning { get; private set; }
    public Symbol _replacementSymbol { get; private set; }

    protected override void Init()
    {
        base.Init();

        // Resolved once so every replaced cell uses the same symbol.
        _replacementSymbol = _model._symbolCollectionManagerModel.GetSymbolForSymbolId(_symbolToSwapTo);

        _model._symbolCollectionManagerModel.OnAfterBoardGeneration += OnAfterBoardGeneration;
        _model.OnPostProcessSpinResults += OnPostProcessSpinResults;
        _model.OnEndOfSpin += OnModelEndOfSpin;
        
        InitData();
    }

    private void InitData()
    {
        // Clears any existing locks so the mechanic starts with no locked reels.
        if (_model._symbolCollectionManagerModel._lockedReels != null)
        {
            for (int i = 0, size = _model._symbolCollectionManagerModel._lockedReels.Length; i < size; i++)
            {
                _model._symbolCollectionManagerModel._lockedReels[i] = false;
            }
        }

        _swapReel = -1;
        _swapSymbol = -1;
    }

    public override void Unload()
    {
        base.Unload();

        _model._symbolCollectionManagerModel.OnAfterBoardGeneration -= OnAfterBoardGeneration;
        _model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
        _model.OnEndOfSpin -= OnModelEndOfSpin;
    }

    private void OnAfterBoardGeneration(SymbolSpriteData[][] board, BoardGenerationPhase phase)
    {
        SonicTuning sTuning = SonicTuning.instance;
        
        // With wild stacks disabled, the board and all state are left untouched, and even locked
        // reels are not refilled.
        if(!sTuning._wildStacksEnabled)
        {
            return;
        }

        _swapReel = -1;
        _swapSymbol = -1;
        _doneRespinning = false;

        if (!PredefinedReelIndexController.UseReelIndexes)
        {
            
            // Counts the current locks to enforce _totalLockedReelsAllowed and to choose between
            // the first-stack and second-stack chance.
            int numLockedReels = 0;
            for (int i = 0, size = _model._symbolCollectionManagerModel._lockedReels.Length; i < size; i++)
            {
                if (_model._symbolCollectionManagerModel._lockedReels[i])
                {
                    numLockedReels++;
                }
            }

            // Evaluates the unmodified board, so a board that already awards free spins, or a
            // triggered sonic spin, gets no new lock.
            var results = _model.GetSpinResults(board);
            var summary = _model.GetSpinResultSummary(results, board);
            var sonicSpins = _model.GetCustomMechanics<CustomSonicSpins>();

            if( numLockedReels < sTuning._totalLockedReelsAllowed 
                && summary._freeSpins == 0 
                && !sonicSpins._triggered)
            {
                float chance;

                // Free-spin sessions use their own chances; for example, with no locks yet the
                // first-stack chance applies.
                if(numLockedReels == 0)
                {
                    chance = _model._isFreeSpinningOrWonFreeSpins ? sTuning._firstWildStackChanceFreeSpins : sTuning._firstWildStackChance;
                }
                else
                {
                    chance = _model._isFreeSpinningOrWonFreeSpins ? sTuning._secondWildStackChanceFreeSpins : sTuning._secondWildStackChance;
                }


                // Scans unlocked reels and their rows in index order, rolling the chance once per
                // matching cell; the first successful roll ends all three loops by pushing j and i
                // to their limits. Example: with chance 0.2 and three matching cells there are up
                // to three rolls, and the first success wins.
                for (int i = 0, size = board.Length; i < size; i++)
                {
                    if (_model._symbolCollectionManagerModel._lockedReels[i]) continue;

                    SymbolSpriteData[] reel = board[i];
                    for (int j = 0, jsize = reel.Length; j < jsize; j++)
                    {
                        for (int k = 0, ksize = _symbolsToSwap.Length; k < ksize; k++)
                        {
                            if (reel[j]._symbolValue == _symbolsToSwap[k])
                            {
                                if (UnityEngine.Random.value < chance)
                                {
                                    _swapReel = i;
                                    _swapSymbol = j;
                                    j = jsize;
                                    i = size;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        else
        {
            // In scripted mode the next entry of the current spin decides: its first -1 on a reel
            // that is not yet locked marks the reel to lock.
            var spin = PredefinedReelIndexController.GetCurrentSpin();
            int currIndex = PredefinedReelIndexController.GetCurrentOrderInSpin();

            // The last entry, or a spin with one entry, has no following entry, so no reel is
            // chosen.
            if(spin.Count == 1 || currIndex >= spin.Count - 1 )
            {
                _swapReel = -1;
            }
            else
            {
                // Reads the next entry without advancing the controller, because currIndex is a
                // local copy.
                int[] nextReel = spin[++currIndex];
                
                for (int i = 0, imax = nextReel.Length; i < imax; i++)
                {
                    if(nextReel[i] == -1 && !_model._symbolCollectionManagerModel._lockedReels[i])
                    {
                        _swapReel = i;
                        break;
                    }
                }
            }
            
            if (_swapReel != -1)
            {
                SymbolSpriteData[] reel = board[_swapReel];
                // The scripted reel still needs a swappable symbol; the first match at the lowest
                // row index sets _swapSymbol.
                for (int i = 0, imax = reel.Length; i < imax; i++)
                {
                    for (int j = 0; j < _symbolsToSwap.Length; j++)
                    {
                        if (reel[i]._symbolValue == _symbolsToSwap[j])
                        {
                            _swapSymbol = i;
                            i = imax;
                            break;
                        }
                    }
                }

                // When the scripted reel has no swappable symbol, the whole script and the current
                // position are logged, while _swapReel stays set and _swapSymbol stays -1.
                if (_swapSymbol == -1)
                {
                    string spinLog = string.Empty;
                    for (int i = 0, imax = spin.Count; i < imax; i++)
                    {
                        for (int k = 0, kmax = spin[i].Length; k < kmax; k++)
                        {
                            spinLog += spin[i][k] + " ";
                        }

                        spinLog += ", ";
                    }

                    Debug.LogError("Error! We had a locked reel but no capsule on reels. FullSpin: " + spinLog + "Current Spin: "+ currIndex);
                }
            }
        }

        // The new reel and every locked reel are filled with the replacement in every row, so
        // locked reels stay full across respins; for example, with reel 1 locked and reel 3
        // chosen, both become all replacement symbols.
        if (_swapReel != -1 || _model._symbolCollectionManagerModel.HasLockedReels())
        {
            for (int i = 0, size = _model._symbolCollectionManagerModel._lockedReels.Length; i < size; i++)
            {
                if (i == _swapReel || _model._symbolCollectionManagerModel._lockedReels[i])
                {
                    for (int j = 0, jsize = board[i].Length; j < jsize; j++)
                    {
                        board[i][j] = new SymbolSpriteData(_replacementSymbol);
                    }
                }
            }
        }
    }
    
    private void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary, SymbolSpriteData[][] board)
    {
        // Finds the first reel made entirely of the replacement symbol that is not locked yet.
        for (int i = 0, size = board.Length; i < size; i++)
        {
            bool allWilds = false;
            // allWilds ends true only if every cell matches, since any other cell resets it and
            // stops the loop; an empty reel stays false.
            for (int j = 0, jsize = board[i].Length; j < jsize; j++)
            {
                if (board[i][j]._symbolValue == _symbolToSwapTo)
                {
                    allWilds = true;
                }
                else
                {
                    allWilds = false;
                    break;
                }
            }

            if (allWilds && !_model._symbolCollectionManagerModel._lockedReels[i])
            {
                // The break means at most one new reel is recorded per spin.
                summary.SetMechanicData(_mechanicDataKey, i);
                if(!SonicTuning.instance._noRespinsOnWildStack)
                {
                    // One special spin is granted unless tuning disables respins on wild stacks.
                    summary._specialSpins = 1;
                }   
                break;
            }
        }
    }

    private void OnModelEndOfSpin()
    {
        SpinResultSummary summary = _model._currentSpinResultSummary;
        int reel;
        // The recorded reel is locked for the next spin; without one, every lock is released and
        // _doneRespinning is set.
        if(summary.TryGetMechanicData(_mechanicDataKey, out reel))
        {
            _model._symbolCollectionManagerModel._lockedReels[reel] = true;
        }
        else
        {
            for(int i = 0, size = _model._symbolCollectionManagerModel._lockedReels.Length; i < size; i++)
            {
                _model._symbolCollectionManagerModel._lockedReels[i] = false;
            }
            _doneRespinning = true;
        }
    }

    private int NumFullWildReels(SymbolSpriteData[][] board)
    {
        return board.Where(FullWildReel).Count();
    }

    private bool FullWildReel(SymbolSpriteData[] reel)
    {
        return !reel.Any(s => s._symbolValue != _symbolToSwapTo);
    }
}
