/*
 * After spin post-processing, sets the summary's number of minigame plays from the count on the
 * first minigame payline, using a lookup table set in the inspector.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class CustomBonusGamePlays : CustomMechanics
{
    [System.Serializable]
    public class ScatterPlaysPair
    {
        public int scatters;
        public int plays;
    }
    
    public SymbolValue _bonusSymbol = SymbolValue.Hi_Bonus;
    public ScatterPlaysPair[] _playsMap;

    protected override void Init()
    {
        base.Init();

        _model.OnPostProcessSpinResults += OnPostProcessSpinResults;
    }

    public override void Unload()
    {
        base.Unload();

        _model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
    }

    private void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary, SymbolSpriteData[][] board)
    {
        var minigamePaylines = summary._minigamePaylines;
        // With no minigame payline the count is 0, so an entry for 0 scatters still applies.
        var numScatsWin        = minigamePaylines.Count == 0 ? 0 : minigamePaylines[0]._count;

        for (int i = 0, numPm = _playsMap.Length; i < numPm; ++i)
        {
            // The first matching entry wins. With no match, _minigamePlays keeps its old value.
            // For example, a map of {3→5, 4→8} and a count of 4 gives 8 plays.
            if (_playsMap[i].scatters == numScatsWin)
            {
                summary._minigamePlays = _playsMap[i].plays;
                break;
            }
        }
    }
}
