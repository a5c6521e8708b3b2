using System.Collections.Generic;

/// <summary>
/// Wins made with a wild pay more: in-a-row wins holding the wild as a substitute are multiplied by
/// _multiplier, or by _freeSpinsMultiplier while free spins remain. ConsistentWildMultipliers applies
/// it when the machine has both.
/// </summary>
public sealed class WildsMultiplier : CustomMechanics
{
    public SymbolValue _wildSymbol = SymbolValue.Hi_Wild;
    public int _multiplier = 2;
    public int _freeSpinsMultiplier = 2;

    private bool _appliedByOther;

    protected override void Init()
    {
        _model.OnBeforeDetermineBestResultOnPayline += OnBeforeDetermineBestResultOnPayline;
    }

    public override void LateInit()
    {
        _appliedByOther = _model._customMechanics.Exists(m => m is ConsistentWildMultipliers);
    }

    public override void Unload()
    {
        _model.OnBeforeDetermineBestResultOnPayline -= OnBeforeDetermineBestResultOnPayline;
    }

    private void OnBeforeDetermineBestResultOnPayline(SymbolSpriteData[][] board, SlotMachineSpinResolverModel.RawSpinResults rawSpinResults)
    {
        if (!_appliedByOther)
        {
            ApplyMultiplier(rawSpinResults, _model._numFreeSpins);
        }
    }

    public void ApplyMultiplier(SlotMachineSpinResolverModel.RawSpinResults rawSpinResults, int numFreeSpins)
    {
        int multiplier = numFreeSpins > 0 ? _freeSpinsMultiplier : _multiplier;
        foreach (List<PaylineResult> line in rawSpinResults._paylines)
        {
            if (line == null)
            {
                continue;
            }
            foreach (PaylineResult result in line)
            {
                if (result._match != PaylineResultMatchType.InARow || result._processPaylineData == null)
                {
                    continue;
                }
                int wilds = result._isScatterOnPayline || result._realSymbolPositions.Count > 0
                    ? result._processPaylineData.NumSubstitutionsOnAny(_wildSymbol, result._realSymbolPositions)
                    : result._processPaylineData.NumSubstitutionsOnLeft(_wildSymbol, result._count);
                if (wilds > 0)
                {
                    result._payOut *= multiplier;
                    result._multiplier *= multiplier;
                }
            }
        }
    }
}
