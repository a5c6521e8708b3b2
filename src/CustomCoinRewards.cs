/*
 * During free spins, or once free spins are won, it awards a multiple of the last bet when each
 * reel that has configured symbols shows at least one of them. The multiplier is drawn from a
 * shuffle bag filled from _weights. The bag is rebuilt on each post-process call, so draws never
 * carry over between spins. A win records the matching cells and adds the amount to the summary's
 * total payout. The cells are also reported to CustomOverlaySymbols, through
 * ShouldPlaceOverlaySymbols, so that no overlay symbols are placed on them.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class CustomCoinRewards : CustomMechanics
{
    [System.Serializable]
    public class SymbolEntry
    {
        public SymbolValue _symbol;
        public int _reelId;
    }
    
    public class SymbolPosition
    {
        public int _row = -1;
        public int _col = -1;
    }
    
    [System.Serializable]
    public class Weight
    {
        public int _quantity;
        public int _multiplier;
    }
    
    public List<SymbolEntry> _symbols;
    public List<Weight> _weights;

    public bool _triggered { get; private set; }
    public double _winAmount { get; private set; }
    public List<SymbolPosition> _symbolPositions { get; private set; }
    private URandom.ShuffleBagCollection<int> _weightsBag;

    protected override void Init()
    {
        _model.OnPostProcessSpinResults += OnPostProcessSpinResults;

        // The handler is hooked only if the model has an overlay mechanic, and Unload mirrors this
        // check.
        var overlayCustom = _model.GetCustomMechanics<CustomOverlaySymbols>();
        if (overlayCustom != null)
        {
            overlayCustom.ShouldPlaceOverlaySymbols += ShouldPlaceOverlaySymbols;
        }
    }

    private void InitWeightsBag()
    {
        var rand = _model._brain._secureRnd._rand;
        _weightsBag = new URandom.ShuffleBagCollection<int>(rand);

        foreach (var weight in _weights)
        {
            // Each multiplier goes into the bag with its _quantity as its count.
            _weightsBag.Add(weight._multiplier, weight._quantity);
        }
    }

    public override void Unload()
    {
        _model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
        
        var overlayCustom = _model.GetCustomMechanics<CustomOverlaySymbols>();
        if (overlayCustom != null)
        {
            overlayCustom.ShouldPlaceOverlaySymbols -= ShouldPlaceOverlaySymbols;
        }
    }

    private void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary, SymbolSpriteData[][] board)
    {
        // A fresh bag is built from _secureRnd on every call.
        InitWeightsBag();

        _triggered = false;
        _symbolPositions = new List<SymbolPosition>();

        bool giveAward = false;
        List<SymbolPosition> posForAward = new List<SymbolPosition>();

        // check if easter win is there
        if (_model._isFreeSpinningOrWonFreeSpins)
        {
            // The award is assumed at first and is cleared by any qualifying reel that lacks its
            // symbol. With no entries at all, the award stays true and triggers with no positions.
            giveAward = true;
            for (int reelId = 0; reelId < _model._reelsConfig._NumReels; ++reelId)
            {
                bool foundOneOnReel = false;
                bool qualifiedReel = false;
                for (int i = 0; i < _symbols.Count; i++)
                {
                    SymbolEntry symbolEntry = _symbols[i];
                    if (symbolEntry._reelId == reelId)
                    {
                        // Reels with no entries never affect the award. If there are entries for
                        // reels 0 and 4 only, the award needs a match on each of those two reels,
                        // and reels 1 to 3 are ignored.
                        qualifiedReel = true;
                        for (int row = 0; row < _model._reelsConfig._Reels[reelId]._NumSymbolsVisible; ++row)
                        {
                            SymbolSpriteData curSymData = board[reelId][row];
                            if (curSymData._symbolValue == symbolEntry._symbol)
                            {
                                // Every matching cell on a qualifying reel is collected. Two
                                // entries with the same reel and symbol add the same cell twice.
                                posForAward.Add(new SymbolPosition() { _col = reelId, _row = row });
                                foundOneOnReel = true;
                            }
                        }
                    }
                }
                // A match from any one of a reel's entries is enough for that reel.
                if ((!foundOneOnReel) && (qualifiedReel))
                {
                    giveAward = false;
                }
            }
        }
        
        if (giveAward)
        {
            _triggered = true;
            foreach (var pos in posForAward)
            {
                _symbolPositions.Add(pos);
            }
        }

        if (_triggered)
        {
            var mult = _weightsBag.Next();

            // A multiplier of 5 and a bet of 100 give 500 added to the total payout. When nothing
            // triggers, _winAmount keeps its last value.
            _winAmount = mult * _model._lastBetAmount;
            summary._totalPayout += _winAmount;

            // Logging happens only outside the simulator.
            if (!SlotMachine.instance._simulatorRunning)
            {
                FC.Debug.LogFormat("CustomCoinRewards: you won x{0:N0} {1:N0}", mult, _winAmount);
            }
        }

    }

    /// <summary>
    /// Here x is the reel, or column, and y is the row. The method returns false only for a
    /// recorded cell on a triggered spin, and true otherwise.
    /// </summary>
    private bool ShouldPlaceOverlaySymbols(int x, int y)
    {
        if (_triggered)
        {
            for (int i = 0; i < _symbolPositions.Count; ++i)
            {
                var pos = _symbolPositions[i];
                if (pos._col == x && pos._row == y)
                {
                    if (!SlotMachine.instance._simulatorRunning)
                    {
                        FC.Debug.LogWarningFormat("not placing {0} {1}", x, y);
                    }
                    return false;
                }
            }
        }
        return true;
    }
}
