/*
 * Treats a group of symbol values as one scatter. Before payline evaluation, it counts all board
 * positions of every symbol in the group. When needed, it also counts the unbroken run of reels
 * from reel 0 that hold any of them. It may add a payout-only scatter result and may store a
 * separate free-spin payline. The post-process handler reads that stored payline and
 * _freeSpinsTriggered, so it relies on the pre-evaluation handler having run first in the same
 * spin.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class CustomMultipleSymbolsScatterPayline : CustomMechanics {
  public SymbolValue[] _symbols;
  public string _groupName;
  public bool _payoutLeftToRight;
  public bool _awardsFreeSpins;
  public bool _awardsFreeSpinsLeftToRight;
  public int _minimumSymbolsForPayout;
  public int _minimumSymbolsForFreeSpinsPayline;

  /// <summary>
  /// One flag per reel, sized once in Init. It is only filled when a left-to-right option is on.
  /// </summary>
  private bool[] _symbolOnReel;
  private PaylineResult _freeSpinPayline;
  private bool _freeSpinsTriggered;

  protected override void Init() {
    _freeSpinsTriggered = false;
    _model.OnBeforeDetermineBestResultOnPayline += OnBeforeDetermineBestResultOnPayline;
    _model.OnPostProcessSpinResults += OnPostProcessSpinResults;
    _symbolOnReel = new bool[_model._reelsConfig._NumReels];
  }

  public override void Unload() {
    _model.OnBeforeDetermineBestResultOnPayline -= OnBeforeDetermineBestResultOnPayline;
    _model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
  }

  private void OnBeforeDetermineBestResultOnPayline(SymbolSpriteData[][] board, SlotMachineSpinResolverModel.RawSpinResults rawSpinResults) {
    _freeSpinsTriggered = false;
    _freeSpinPayline = null;

    for (int i = 0; i < _symbolOnReel.Length; i++) {
      _symbolOnReel[i] = false;
    }

    List<SymbolPosition> positions = new List<SymbolPosition>();
    int count = 0;
    for (int i = 0, n = _symbols.Length; i < n; i++) {
      List<SymbolPosition> symbolPositions = SlotMachineSpinResolverModel.GetSymbolPositions(_symbols[i], board);
      count += symbolPositions.Count;
      for (int k = 0, kn = symbolPositions.Count; k < kn; k++) {
        if (_awardsFreeSpinsLeftToRight || _payoutLeftToRight) {
          _symbolOnReel[symbolPositions[k]._reel] = true;
        }

        positions.Add(symbolPositions[k]);
      }
    }

    // Below both minimums nothing is added and no free spins are set, since the flags were reset
    // above.
    if (count < _minimumSymbolsForPayout && count < _minimumSymbolsForFreeSpinsPayline) {
      return;
    }

    // Example: group symbols on reels 0, 1 and 3 give a run of 2, because the empty reel 2 stops
    // the count.
    int leftToRightCount = 0;
    if (_awardsFreeSpinsLeftToRight || _payoutLeftToRight) {
      for (int i = 0; i < _symbolOnReel.Length; i++) {
        if (_symbolOnReel[i]) {
          leftToRightCount++;
        } else {
          break;
        }
      }
    }

    // The result is labelled with the group's first symbol, but its count and positions cover the
    // whole group.
    PaylineResult paylineResult = new PaylineResult(_model, PaylineResultMatchType.Scatter, _symbols[0], count, true, _groupName, 0, 1);
    paylineResult.SetPositionsFromList(positions);
    paylineResult._awardPayoutOnly = true;

    // With left-to-right payout only the left run qualifies, and the paid count is then the left
    // run.
    if (_payoutLeftToRight ? leftToRightCount >= _minimumSymbolsForPayout : count >= _minimumSymbolsForPayout) {
      if (_payoutLeftToRight) {
        paylineResult._count = leftToRightCount;
      }
      rawSpinResults._scatter.Add(paylineResult);
    }

    // The free-spin payline is built on its own, so free spins can trigger even when no payout
    // result was added.
    if (_awardsFreeSpinsLeftToRight ? leftToRightCount >= _minimumSymbolsForFreeSpinsPayline : count >= _minimumSymbolsForFreeSpinsPayline) {
      _freeSpinPayline = new PaylineResult(_model, PaylineResultMatchType.Scatter, _symbols[0], count, true, _groupName, 0, 1);
      _freeSpinPayline.SetPositionsFromList(positions);
      if (_awardsFreeSpinsLeftToRight) {
        _freeSpinPayline._count = leftToRightCount;
      }
      _freeSpinsTriggered = true;
    }
  }

  public void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary, SymbolSpriteData[][] board) {
    if (_freeSpinsTriggered && _awardsFreeSpins) {
      summary._freeSpinsPaylines.Add(_freeSpinPayline);
      // Free spins are 5 plus the positions beyond the model's scatter win count. Example: 4
      // positions with a win count of 3 gives 6; the left-run count is not used here.
      int extraFreeSpins = Mathf.Max(_freeSpinPayline._symbolPositions.Length - _model._scatterWinCount, 0);
      summary._freeSpins += (5 + extraFreeSpins);
    }
  }
}
