/// <summary>
/// After each board generation, checks whether the center reel (index 2) is fully covered with
/// wilds. If so, it puts extra wilds at random non-scatter cells on reels 0–1 and 3–4, and records
/// each change in _changedSymbols. It then clears the prefab data of every wild off the center
/// reel. _triggered and _changedSymbols are rebuilt on every generation, so they only describe the
/// latest board.
/// </summary>
public sealed class CustomRandomSymbols : CustomMechanics {
  public class ChangedSymbol {
    public SymbolValue _oldValue;
    public SymbolValue _newValue;

    public ChangedSymbol(SymbolValue oldVal, SymbolValue newVal) {
      _oldValue = oldVal;
      _newValue = newVal;
    }
  }

  public bool _triggered { get; private set; }
  public ChangedSymbol[][] _changedSymbols { get; private set; }

  private SymbolValue _randomSymbol = SymbolValue.Hi_Wild;

  protected override void Init() {
    _triggered = false;
    _model._symbolCollectionManagerModel.OnAfterBoardGeneration += OnAfterBoardGeneration;
  }

  public override void Unload() {
    _model._symbolCollectionManagerModel.OnAfterBoardGeneration -= OnAfterBoardGeneration;
  }

  private void OnAfterBoardGeneration(SymbolSpriteData[][] board, BoardGenerationPhase phase) {
    _triggered = false;
    // One row per reel, sized to that reel's visible symbols; a null cell means that cell was not
    // changed.
    _changedSymbols = new ChangedSymbol[_model._reelsConfig._NumReels][];
    for (int i = 0; i < _model._reelsConfig._NumReels; i++) {
      _changedSymbols[i] = new ChangedSymbol[_model._reelsConfig._Reels[i]._NumSymbolsVisible];
    }

    // trigger logic is that we have 3 Random Symbols on center reel (reel idx 2)
    _triggered = _model._symbolCollectionManagerModel.BoardReelIsCoveredWithSymbol(board, 2, _randomSymbol);
    if (_triggered) {
      int numToReplaceOnSide = GetNumToReplaceOnSide();

      for (int side = 0; side < 2; side++) {
        // left side is reels 0,1
        // right side is 3,4
        int start = side == 0 ? 0 : 3;
        int end = side == 0 ? 2 : 5;

        // Each side gets the same number of new wilds, chosen once per trigger.
        for (int numReplaced = 0; numReplaced < numToReplaceOnSide; numReplaced++) {
          bool foundPosition = false;
          int numTries = 0;
          while (!foundPosition) {
            int reelIdx = NextRandomInRange(start, end);
            int numVisibleSymbols = _model._reelsConfig._Reels[reelIdx]._NumSymbolsVisible;
            int symIdx = NextRandomInRange(0, numVisibleSymbols);

            SymbolValue oldSymbol = board[reelIdx][symIdx]._symbolValue;
            // Scatters and cells already changed are rejected, so no cell is replaced twice.
            if (oldSymbol != SymbolValue.Hi_Scatter && _changedSymbols[reelIdx][symIdx] == null) {
              _changedSymbols[reelIdx][symIdx] = new ChangedSymbol(oldSymbol, _randomSymbol);
              board[reelIdx][symIdx]._symbolValue = _randomSymbol;
              board[reelIdx][symIdx]._useCustomAnimationForSprite = false;

              foundPosition = true;
            }
            else if (++numTries >= 100) {
              if (!SlotMachine.instance._simulatorRunning) {
                FC.Debug.LogError("Couldn't find good position to place random symbol.");
              }
              break;
            }
          }
        }
      }

      // clear the prefabs of wild symbols outside the center reel
      for (int i = 0; i < _model._reelsConfig._NumReels; i++) {
        for (int j = 0; j < _model._reelsConfig._Reels[i]._NumSymbolsVisible; j++) {
          // This covers both the newly placed wilds and any wilds that were already off the center
          // reel.
          if(i != 2 && board[i][j]._symbolValue == SymbolValue.Hi_Wild) {
            board[i][j]._symbolAnimationPrefab = null;
            board[i][j]._symbolStaticPrefab = null;
            board[i][j]._dynamicHeightTallSymbols = null;
          }
        }
      }
    }
  }

  int GetNumToReplaceOnSide() {
    // Get amount of random wilds on either side based on probabilities
    int numToReplaceOnSide = 0;
    // A nonzero free spin count is taken to mean free spins.
    bool freespins = (_model._numFreeSpins != 0);
    if (freespins) {
      // During free spins there is a 30% chance of 3 wilds per side and otherwise 2. On other
      // spins it is 30% for 2 and otherwise 1, so a normal trigger adds 2 or 4 wilds in all.
      if (UnityEngine.Random.value <= 0.3f) {
        numToReplaceOnSide = 3;
      }
      else {
        numToReplaceOnSide = 2;
      }
    }
    else {
      if (UnityEngine.Random.value <= 0.3f) {
        numToReplaceOnSide = 2;
      }
      else {
        numToReplaceOnSide = 1;
      }
    }

    return numToReplaceOnSide;
  }

  int NextRandomInRange(int start, int end) {
    // The range result is cast to int before it is used as a reel or row index.
    return (int)_brain._secureRnd.Range(start, end);
  }
}
