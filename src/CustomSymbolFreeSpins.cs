/*
 * Scans the final board after each spin for reels that hold exactly a required count of one
 * symbol, and awards free spins for each such reel. The model's post-process event drives
 * OnPostProcessSpinResults. It clears and then refills the trigger flag, the free-spin total and
 * two parallel position lists, so they always describe only the latest spin. Unless a custom
 * animation is used, it also adds a scatter payline result to both the results and the summary.
 */
using System.Collections.Generic;

public sealed class CustomSymbolFreeSpins : CustomMechanics
{
    public SymbolValue _symbol;
    public int _numberPerReelRequired;
    public int _freeSpinsPerSymbol;
    public bool _usingCustomAnimation = false;

    public bool _triggered { get; private set; }
    public int _freeSpins { get; private set; }
    /// <summary>
    /// _reelPositions and _symbolPositions are parallel lists, where index i holds the reel and row
    /// of one matching symbol; both stay null until the first spin is processed.
    /// </summary>
    public List<int> _reelPositions { get; private set; }
    public List<int> _symbolPositions { get; private set; }

    protected override void Init()
    {
        _model.OnPostProcessSpinResults += OnPostProcessSpinResults;
    }

    public override void Unload()
    {
        // Unsubscribe to prevent leaking
        _model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
    }

    /// <summary>
    /// Compares the pair at the same index in both lists, so reel and col match only when they were
    /// recorded together; with lists [2,2] and [0,1], (2,1) gives true and (1,0) gives false.
    /// </summary>
    public bool ContainsSymbol(int reelId, int col)
    {
        for (int i = 0; i < _reelPositions.Count; i++)
        {
            if (_reelPositions[i] == reelId && _symbolPositions[i] == col)
                return true;
        }

        return false;
    }

    void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary, SymbolSpriteData[][] board)
    {
        // Every call starts from a clean state, so nothing from an earlier spin carries into this
        // one.
        _triggered = false;
        _freeSpins = 0;
        _symbolPositions = new List<int>();
        _reelPositions = new List<int>();

        // Only used when _usingCustomAnimation is false (so the bonus system swaps the images)
        List<int> reelIds = new List<int>();
        List<int> rowIds = new List<int>();
        for (int reelId = 0; reelId < board.Length; reelId++)
        {
            int countPaid = 0;
            List<int> rows = new List<int>();

            for (int row = 0; row < board[reelId].Length; row++)
            {
                SymbolValue symVal = board[reelId][row]._symbolValue;

                if (symVal != _symbol)
                {
                    continue;
                }

                countPaid++;
                rows.Add(row);
            }

            // Uses exact equality, so a reel with one more symbol than required does not trigger;
            // with 3 required and _freeSpinsPerSymbol 5, two qualifying reels give 10 free spins.
            if (countPaid == _numberPerReelRequired)
            {
                _triggered = true;
                _freeSpins += _freeSpinsPerSymbol;

                // save positions
                for (int i = 0; i < rows.Count; i++)
                {
                    _reelPositions.Add(reelId);
                    _symbolPositions.Add(rows[i]);
                }

                // Only a reel filled entirely with the symbol gets a payline position, stored as
                // row 0 of that reel; a partial reel is logged and left out of the payline.
                if (_numberPerReelRequired == board[reelId].Length)
                {
                    reelIds.Add(reelId);
                    rowIds.Add(0);
                }
                else
                {
                    FC.Debug.LogError("Payline symbol positions should be fixed.");
                }
            }
        }

        if (!_triggered)
            return;
        if (!_usingCustomAnimation)
        {
            // The count passed here is the number of fully filled reels, not the number of symbols
            // found.
            PaylineResult result = new PaylineResult(_model, PaylineResultMatchType.Scatter, _symbol, reelIds.Count, false, string.Empty, 0, 1);
            summary._freeSpinsPaylines.Add(result);
            results.Add(result);

            // reelIds and rowIds grow together, so positions are assigned only when at least one
            // fully filled reel was found.
            if (reelIds.Count > 0 && rowIds.Count > 0)
            {
                result._reelPositions = reelIds.ToArray();
                result._symbolPositions = rowIds.ToArray();
            }
        }

        // Set in both animation modes, so the free-spin award does not depend on the payline
        // result.
        summary._freeSpins = _freeSpins;
    }
}
