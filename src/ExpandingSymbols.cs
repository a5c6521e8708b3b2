using System.Collections.Generic;

/// <summary>
/// An expanding symbol: when _symbol lands, its whole reel turns into _expandTo, always during free
/// spins (with _alwaysInFreeSpins) and otherwise on a draw under _chance. The reels it expanded on
/// are in _expandedReels.
/// </summary>
public sealed class ExpandingSymbols : CustomMechanics
{
    public SymbolValue _symbol = SymbolValue.Hi_Wild;
    public SymbolValue _expandTo = SymbolValue.Hi_Wild;
    public float _chance = 0.25f;
    public bool _alwaysInFreeSpins = true;

    public List<int> _expandedReels = new List<int>();

    private SymbolCollectionManagerModel _scmm;

    protected override void Init()
    {
        _scmm = _model._symbolCollectionManagerModel;
        _scmm.OnAfterBoardGeneration += OnAfterBoardGeneration;
    }

    public override void Unload()
    {
        _scmm.OnAfterBoardGeneration -= OnAfterBoardGeneration;
    }

    private void OnAfterBoardGeneration(SymbolSpriteData[][] board, BoardGenerationPhase phase)
    {
        if (phase == BoardGenerationPhase.Final)
        {
            _expandedReels.Clear();
        }

        bool always = _alwaysInFreeSpins && _model._isFreeSpinningOrWonFreeSpins;
        for (int reel = 0; reel < board.Length; reel++)
        {
            if (_scmm.NumSymbolOnFinalReel(reel, new[] { _symbol }, board) == 0 || (!always && _brain._secureRnd.Value() >= _chance))
            {
                continue;
            }

            for (int row = 0; row < board[reel].Length; row++)
            {
                SymbolSpriteData expanded = _scmm.PutSpriteInfoIntoSymbolData(new SymbolSpriteData(_expandTo));
                if (phase == BoardGenerationPhase.Final)
                {
                    _scmm.ReplaceExistingSymbolValueInFinalBoard(reel, row, expanded);
                }
                else
                {
                    board[reel][row] = expanded;
                }
            }
            if (phase == BoardGenerationPhase.Final)
            {
                _expandedReels.Add(reel);
            }
        }
    }
}
