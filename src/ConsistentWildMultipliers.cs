/*
 * Scales the payouts of a spin before the best payline result is chosen. It first lets the
 * WildsMultiplier mechanic, if one is registered on the model, apply its multiplier using the
 * free-spin count. Then, while free-spinning or after free spins are won, it multiplies the
 * scatter results and every non-null payline's results by _extraFreeSpinsMultiplier.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class ConsistentWildMultipliers : CustomMechanics
{
    public float _extraFreeSpinsMultiplier;

    private WildsMultiplier _wildsMulitiplier;

    protected override void Init()
    {
        _wildsMulitiplier = _model.GetCustomMechanics<WildsMultiplier>();
        // Init subscribes and Unload unsubscribes, so the pair must stay balanced.
        _model.OnBeforeDetermineBestResultOnPayline += OnBeforeDetermineBestResultOnPayline;
    }

    public override void Unload()
    {
        _model.OnBeforeDetermineBestResultOnPayline -= OnBeforeDetermineBestResultOnPayline;
    }

    private void OnBeforeDetermineBestResultOnPayline(SymbolSpriteData[][] board,
                                                      SlotMachineSpinResolverModel.RawSpinResults rawSpinResults) {
        if (_wildsMulitiplier != null)
        {
            _wildsMulitiplier.ApplyMultiplier(rawSpinResults, _model._numFreeSpins);
        }
        // A value of zero or less turns the extra scaling off.
        if (_model._isFreeSpinningOrWonFreeSpins && _extraFreeSpinsMultiplier > 0)
        {
            ApplyExtra(rawSpinResults._scatter);
            for (int i = 0, numPl = rawSpinResults._paylines.Count; i < numPl; ++i)
            {
                var pl = rawSpinResults._paylines[i];
                if (pl != null)
                {
                    ApplyExtra(pl);
                }
            }
        }
    }
        
    private void ApplyExtra(List<PaylineResult> res)
    {
        for (int i = 0; i < res.Count; ++i)
        {
            var r = res[i];
            r._payOut     *= _extraFreeSpinsMultiplier;
            // The payout keeps the fractional factor but the integer multiplier uses its
            // truncation: with 2.5, a payout of 10 becomes 25 while a multiplier of 3 becomes 6.
            r._multiplier *= (int)_extraFreeSpinsMultiplier;
        }
    }
}
