/*
 * Replaces payouts of results for one configured symbol before spin results are processed. Every
 * result with that symbol gets a payout drawn from a weighted shuffle bag or a constant, depending
 * on the detection method. The totals are kept as _extraPayout and, scaled by the last bet, as
 * _extraCoins. RewardLiteral shows those coins only when something triggered.
 */
using System.Collections.Generic;

public sealed class CustomPaylineRewards : CustomMechanics {
  public enum PayoutDetectionMethod {
    SimpleShuffleBag,
    ConstantPayout,
  }

  public bool _triggered { get; private set; }
  public double _extraPayout { get; private set; }
  public double _extraCoins { get; private set; }

  [System.Serializable]
  public class SymbolEntry {
    public SymbolValue _symbol;
  }

  public class SymbolPosition {
    public int _row = -1;
    public int _col = -1;
  }

  [System.Serializable]
  public class Weight {
    public float _payOut;
    public int _quantity;
  }

  public SymbolEntry _symbol;
  public PayoutDetectionMethod _payoutDetectionMethod;

  public List<Weight> _weights;
  public float _constantPayout;

  URandom.ShuffleBagCollection<float> _weightsBag;

  protected override void Init() {
    _model.OnPreProcessSpinResults += OnPreProcessSpinResults;
  }

  public override void Unload() {
    _model.OnPreProcessSpinResults -= OnPreProcessSpinResults;
  }

  public override string RewardLiteral() {
    if (_triggered) {
      // N0 formats with group separators and no decimal places.
      return _extraCoins.ToString("N0");
    }
    return string.Empty;
  }

  void OnPreProcessSpinResults(List<PaylineResult> results, SymbolSpriteData[][] board) {
    // All three values are reset each spin, so they describe only the latest results.
    _triggered = false;
    _extraPayout = 0.0d;
    _extraCoins = 0.0d;

    for (int i = 0; i < results.Count; i++) {
      PaylineResult result = results[i];

      if (result._symbol != _symbol._symbol) {
        continue;
      }

      // The new value is written through _payOutUnsafe and then read back through _payOut for the
      // total.
      result._payOutUnsafe = GetPayout();
      _extraPayout += result._payOut;
      _triggered = true;
    }

    // Example: two matching results paying 5 and 10 with a bet of 2 give an extra payout of 15 and
    // 30 coins.
    _extraCoins = _extraPayout * _model._lastBetAmount;
  }

  float GetPayout() {
    switch (_payoutDetectionMethod) {
      case PayoutDetectionMethod.SimpleShuffleBag:
        // The bag is rebuilt from _weights on every call, so no draw state carries over between
        // results or spins.
        InitWeightsBag();
        return _weightsBag.Next();
      case PayoutDetectionMethod.ConstantPayout:
        return _constantPayout;
    }

    return _constantPayout;
  }

  void InitWeightsBag() {
    var rnd = _model._brain._secureRnd._rand;

    _weightsBag = new URandom.ShuffleBagCollection<float>(rnd);
    foreach (var entry in _weights) {
      // Each payout value is added with its quantity, which sets its weight in the bag.
      _weightsBag.Add(entry._payOut, entry._quantity);
    }
  }
}
