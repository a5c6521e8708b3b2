/*
 * Before the best result on each payline is chosen, multiplies the payouts of matching payline and
 * scatter results. Each configured entry is filtered by spin mode against whether the machine is
 * free spinning or has won free spins. An entry then applies to every in-a-row payline list or to
 * the scatter list, depending on its match type. _triggered tells whether any multiplier above
 * zero was applied in the current evaluation. Init subscribes and Unload unsubscribes.
 */
using System.Collections.Generic;

public sealed class CustomMulitpliers : CustomMechanics {
  public bool _triggered { get; private set; }

  public enum SpinMode {
    Normal,
    FreeSpins,
    Both
  }

  [System.Serializable]
  public class SymbolEntry {
    public bool _allSymbols;
    public SymbolValue _symbol = SymbolValue.Hi_Scatter;
    public PaylineResultMatchType _match = PaylineResultMatchType.InARow;
    public SpinMode _spinMode = SpinMode.Both;
    public float _payoutMultiplier;
    /// <summary>
    /// When true, the X1–X5 fields replace _payoutMultiplier, chosen by the result's symbol count.
    /// </summary>
    public bool _payoutDependsOnSymbolNumber;
    public float _payoutMultiplierX1;
    public float _payoutMultiplierX2;
    public float _payoutMultiplierX3;
    public float _payoutMultiplierX4;
    public float _payoutMultiplierX5;
  }

  public List<SymbolEntry> _symbols = new List<SymbolEntry>();

  protected override void Init() {
    _triggered = false;
    _model.OnBeforeDetermineBestResultOnPayline += OnBeforeDetermineBestResultOnPayline;
  }

  public override void Unload() {
    _model.OnBeforeDetermineBestResultOnPayline -= OnBeforeDetermineBestResultOnPayline;
  }

  private void OnBeforeDetermineBestResultOnPayline(SymbolSpriteData[][] board, SlotMachineSpinResolverModel.RawSpinResults rawSpinResults) {
    // Reset on every evaluation, so it only reflects the current spin.
    _triggered = false;
    foreach (var sym in _symbols) {
      if (_model._isFreeSpinningOrWonFreeSpins && sym._spinMode == SpinMode.Normal) {
        continue;
      }

      if (!_model._isFreeSpinningOrWonFreeSpins && sym._spinMode == SpinMode.FreeSpins) {
        continue;
      }

      if (sym._match == PaylineResultMatchType.None) {
        FC.Debug.LogError("Match type cannot be None");
        continue;
      }

      if (sym._match == PaylineResultMatchType.InARow) {
        // In-a-row entries visit every payline's result list; paylines with a null list are
        // skipped.
        for (int l = 0, n = rawSpinResults._paylines.Count; l < n; l++) {
          List<PaylineResult> paylineResults = rawSpinResults._paylines[l];
          if (paylineResults == null) {
            continue;
          }

          ApplyMultiplier(sym, paylineResults);
        }
      } else if (sym._match == PaylineResultMatchType.Scatter) {
        ApplyMultiplier(sym, rawSpinResults._scatter);
      }
    }
  }

  private void ApplyMultiplier(SymbolEntry sym, List<PaylineResult> results) {
    for (int k = 0; k < results.Count; k++) {
      PaylineResult paylineResult = results[k];
      // _allSymbols lets an entry apply to results of any symbol.
      if (paylineResult._symbol != sym._symbol && !sym._allSymbols) {
        continue;
      }

      // A result whose match type differs is always skipped; the error is only logged outside the
      // simulator and for entries not set to all symbols.
      if (paylineResult._match != sym._match) {
        if (!_model.SimulatorRunning() && !sym._allSymbols) {
          // We can let it through to possibly apply multiplier when match is 'All Symbols'. SD-13290
          FC.Debug.LogError("Why different match type here!");
        }
        continue;
      }

      float newPayoutMultiplier = 0f;
      if (sym._payoutDependsOnSymbolNumber) {
        // Counts outside 1–5 leave the multiplier at 0, so the result is left unchanged.
        switch (paylineResult._count) {
          case 1:
            newPayoutMultiplier = sym._payoutMultiplierX1;
            break;
          case 2:
            newPayoutMultiplier = sym._payoutMultiplierX2;
            break;
          case 3:
            newPayoutMultiplier = sym._payoutMultiplierX3;
            break;
          case 4:
            newPayoutMultiplier = sym._payoutMultiplierX4;
            break;
          case 5:
            newPayoutMultiplier = sym._payoutMultiplierX5;
            break;
        }
      } else {
        newPayoutMultiplier = sym._payoutMultiplier;
      }

      // Example: a payout of 2.5 with a multiplier of 3 becomes 7.5 and _multiplier is set to 3. A
      // multiplier of 1.5 scales the payout by 1.5 but stores 1 in the int field.
      if (newPayoutMultiplier > 0) {
        paylineResult._payOut *= newPayoutMultiplier;
        paylineResult._multiplier = (int)newPayoutMultiplier;
        _triggered = true;
      }
    }
  }
}
