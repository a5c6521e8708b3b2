using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Free spins by the number of scatters: 2, 3, 4, or 5 and more give _on2Amount … _on5Amount spins
/// instead of the usual 5 plus one for each scatter over the needed count.
/// </summary>
public sealed class CustomFreeSpins : CustomMechanics
{
    public int _on2Amount = 5;
    public int _on3Amount = 5;
    public int _on4Amount = 10;
    public int _on5Amount = 15;

    protected override void Init()
    {
        _model.OnPostProcessSpinResults += OnPostProcessSpinResults;
    }

    public override void Unload()
    {
        _model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
    }

    private void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary, SymbolSpriteData[][] board)
    {
        foreach (PaylineResult result in summary._freeSpinsPaylines)
        {
            if (result._symbol != SymbolValue.Hi_Scatter || result._awardPayoutOnly)
            {
                continue;
            }
            int count = result._symbolPositions.Length;
            summary._freeSpins -= SlotMachineModel.FREE_SPINS + Mathf.Max(count - _model._scatterWinCount, 0);
            summary._freeSpins += count <= 2 ? _on2Amount : count == 3 ? _on3Amount : count == 4 ? _on4Amount : _on5Amount;
        }
    }
}
