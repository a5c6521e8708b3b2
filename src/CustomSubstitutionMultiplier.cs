/*
 * Runs before the best result on each payline is chosen, and scales payouts on InARow lines. Each
 * configured symbol substituting on a line multiplies that line's factor. When the factor ends
 * above 1, both the payout and the multiplier are scaled by it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Allows overwriting existing normal mechanic behaviour and add new mechanics for the slot machine
/// </summary>

public sealed class CustomSubstitutionMultiplier : CustomMechanics
{
	[Serializable]
	public class Multiplier
	{
		public SymbolValue _symbol;
		public int _multiplier;
		public bool _stack = true;  //whether the multipliers stack
	}

	public List<Multiplier> _multipliers = new List<Multiplier>();

	protected override void Init()
    {
        _model.OnBeforeDetermineBestResultOnPayline += OnBeforeDetermineBestResultOnPayline;
    }
    
    public override void Unload()
    {
        _model.OnBeforeDetermineBestResultOnPayline -= OnBeforeDetermineBestResultOnPayline;
    }

	void OnBeforeDetermineBestResultOnPayline(SymbolSpriteData[][] board, SlotMachineSpinResolverModel.RawSpinResults rawSpinResults) {
		for(int i = 0, iMax = rawSpinResults._paylines.Count; i < iMax; ++i) {
			var line = rawSpinResults._paylines[i];
			if(line != null) {
				for(int j = 0, jMax = line.Count; j < jMax; ++j) {
					var payline = line[j];
					var m = 1;

	                for (int k = 0, kMax = _multipliers.Count; k < kMax; ++k) {
						var mult = _multipliers[k];
						if (payline._match == PaylineResultMatchType.InARow) {
							var num = 0;
							// For a scatter on a payline, substitutions are counted over the real
							// symbol positions. Otherwise they are counted from the left across
							// the payline's count.
							if (payline._isScatterOnPayline) {
								num = payline._processPaylineData.NumSubstitutionsOnAny(mult._symbol, payline._realSymbolPositions);
							} else {
								num = payline._processPaylineData.NumSubstitutionsOnLeft(mult._symbol, payline._count);
							}

							if (num > 0) {
								// Stacking raises the multiplier to the number of substitutions: 2
								// with 3 substitutions gives 8. Without stacking it gives 2.
								// Several entries multiply together, so 8 and then 3 give 24.
								if (mult._stack) {
									m *= (int)Mathf.Pow(mult._multiplier, num);
								} else {
									m *= (int)mult._multiplier;
								}
							}
						}
					}
					
					// m stays 1 when nothing applies, and a 0 multiplier gives 0; neither changes
					// the payline.
					if (m > 1) {
						payline._payOut = payline._payOut * m;
						payline._multiplier *= m;
					}
				}
			}
		}
	}
}
