using System;
using System.Collections.Generic;

/// <summary>
/// Marks up to _maxOverlays random cells of the board with _overlaySymbol (shown over the symbol
/// there), on a spin that draws under _chance. Other mechanics can keep cells free through
/// ShouldPlaceOverlaySymbols(reel, row). The marked cells are in the summary under "overlaySymbols".
/// </summary>
public sealed class CustomOverlaySymbols : CustomMechanics
{
    public SymbolValue _overlaySymbol = SymbolValue.Xp_Star;
    public float _chance = 0.1f;
    public int _maxOverlays = 1;

    public event Func<int, int, bool> ShouldPlaceOverlaySymbols;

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
        List<SymbolPosition> placed = new List<SymbolPosition>();
        UnityRandom rnd = _brain._secureRnd;
        if (rnd.Value() < _chance)
        {
            for (int i = 0; i < _maxOverlays; i++)
            {
                int reel = (int)rnd.Range(0, board.Length);
                int row = (int)rnd.Range(0, board[reel].Length);
                if (board[reel][row]._overlaySymbol == SymbolValue.None && MayPlace(reel, row))
                {
                    board[reel][row]._overlaySymbol = _overlaySymbol;
                    placed.Add(new SymbolPosition(reel, row));
                }
            }
        }
        summary.SetMechanicData("overlaySymbols", placed);
    }

    private bool MayPlace(int reel, int row)
    {
        if (ShouldPlaceOverlaySymbols != null)
        {
            foreach (Func<int, int, bool> check in ShouldPlaceOverlaySymbols.GetInvocationList())
            {
                if (!check(reel, row))
                {
                    return false;
                }
            }
        }
        return true;
    }
}
