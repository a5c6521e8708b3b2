using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Custom scatter
/// </summary>

public sealed class CustomScatterPayout : CustomMechanics
{	/// <summary>
	/// If to use group payline name to find scatter instead of symbol value
	/// </summary>
	public bool _useGroupPayline = false;
	/// <summary>
	/// Group payline name to look for
	/// </summary>
	public string _groupName = null;
	/// <summary>
	/// If the payout should change with the symbol count
	/// </summary>
	public bool _payoutDependsOnSymbolNumber = false;
	/// <summary>
	/// The symbol this scatter is looking for
	/// </summary>
	public SymbolValue _symbol = SymbolValue.Hi_Scatter;
	/// <summary>
	/// The payout for scatter any count
	/// </summary>
	public float _payoutMultiplier = 2;
	/// <summary>
	/// The payout if there are 3 symbols
	/// </summary>
	public float _payoutMultiplierX3 = 2;
	/// <summary>
	/// The payout multipler for x2 symbols if _payoutDependsOnSymbolNumber is true
	/// </summary>
	public float _payoutMultiplierX2;
	/// <summary>
	/// The payout multipler for x4 symbols if _payoutDependsOnSymbolNumber is true
	/// </summary>
	public float _payoutMultiplierX4 = 2;
	/// <summary>
	/// The payout multipler for x5 symbols if _payoutDependsOnSymbolNumber is true
	/// </summary>
	public float _payoutMultiplierX5 = 2;
	/// <summary>
	/// The payout multipler for x6 symbols if _payoutDependsOnSymbolNumber is true
	/// </summary>
	public float _payoutMultiplierX6 = 2;
	/// <summary>
	/// The payout multipler for x7 symbols if _payoutDependsOnSymbolNumber is true
	/// </summary>
	public float _payoutMultiplierX7 = 2;
	/// <summary>
	/// The payout multipler for x8 symbols if _payoutDependsOnSymbolNumber is true
	/// </summary>
	public float _payoutMultiplierX8 = 2;
	/// <summary>
	/// The payout multipler for x9 symbols if _payoutDependsOnSymbolNumber is true
	/// </summary>
	public float _payoutMultiplierX9 = 2;
	/// <summary>
	/// The payout multipler for x10 symbols if _payoutDependsOnSymbolNumber is true
	/// </summary>
	public float _payoutMultiplierX10 = 2;
	/// <summary>
	/// If payout should be normalized by using payline result - e.x. there should be 5 scatters but for some reason there was a scrambling on the reels and the machine got to read more than 5
	/// </summary>
	public bool _normalizePayout;
	/// <summary>
	/// Whether to evaluate which things should take priority over each other. Scatter and other items will trigger on top of each other making them both give out payout. In most cases we want to remove other payouts but in some cases a higher payout should take priority
	/// </summary>
	public bool _prioritiseByPayout;

	/// <summary>
	/// If this scatter was triggered
	/// </summary>
	public bool _triggered { get; private set; }
	/// <summary>
	/// The payout for this scatter
	/// </summary>
	public double _payout { get; private set; }
	
	protected override void Init()
	{
		_triggered = false;
		_model.OnBeforeDetermineBestResultOnPayline += OnBeforeDetermineBestResultOnPayline;
	}
	
	public override void Unload()
	{
	    _model.OnBeforeDetermineBestResultOnPayline -= OnBeforeDetermineBestResultOnPayline;
	}

	/// <summary>
	/// Runs before best results are picked, so removing paylines or scatters here decides what can
	/// pay this spin.
	/// </summary>
	public void OnBeforeDetermineBestResultOnPayline(SymbolSpriteData[][] board, SlotMachineSpinResolverModel.RawSpinResults rawSpinResults)
	{
		// State is reset first so an early return leaves the scatter untriggered with zero payout.
		_triggered = false;
		_payout = 0;
		var positions = SlotMachineSpinResolverModel.GetSymbolPositions(_symbol, board);
		// Board count is the default; with group paylines the matched scatter's own count replaces
		// it.
		var count = positions.Count;
		PaylineResult scatter = null;

		for (int i = 0; i < rawSpinResults._scatter.Count; ++i) {
			var line = rawSpinResults._scatter[i];
			if(_useGroupPayline) {
				if(line._groupName == _groupName && line._match == PaylineResultMatchType.Scatter) {
					scatter = line;
					count = line._count;
					break;
				}
			} else if(line._symbol == _symbol && line._match == PaylineResultMatchType.Scatter) {
				scatter = line;
				break;
			}
		}

		// Fewer than two scatters never pay, whatever multipliers are set.
		if(count < 2) {
			return;
		}

		var payoutMultiplier = 0.0;
	    if (_payoutDependsOnSymbolNumber) {
	        // Counts above ten match no case and keep a multiplier of zero, so they pay nothing.
	        switch (count) {
	            case 2:
	                payoutMultiplier = _payoutMultiplierX2;
	                break;
				case 3:
					payoutMultiplier = _payoutMultiplierX3;
					break;
	            case 4:
	                payoutMultiplier = _payoutMultiplierX4;
	                break;
	            case 5:
	                payoutMultiplier = _payoutMultiplierX5;
	                break;
	            case 6:
	                payoutMultiplier = _payoutMultiplierX6;
	                break;
	            case 7:
	                payoutMultiplier = _payoutMultiplierX7;
	                break;
	            case 8:
	                payoutMultiplier = _payoutMultiplierX8;
	                break;
	            case 9:
	                payoutMultiplier = _payoutMultiplierX9;
	                break;
	            case 10:
	                payoutMultiplier = _payoutMultiplierX10;
	                break;
	        }
	    } else {
	        payoutMultiplier = _payoutMultiplier;
	    }

		// Do not do anything if is zero
		if (payoutMultiplier <= 0) {
			return;
		}

		// Scatter and ordinary paylines of the same symbol can both trigger; here only the higher
		// payout survives.
		if(_prioritiseByPayout) {
		
			bool keepScatter = false;
			var _linesToDestroy = new List<LineToDestroyEntry>();

			// Compare the payout of every non-scatter payline of the same symbol with the scatter payout
			for (int i = 0, iMax = rawSpinResults._paylines.Count; i < iMax; ++i) {
				var line = rawSpinResults._paylines[i];
				if(line != null) {
					for (int j = 0, jMax = line.Count; j < jMax; ++j) {
						var scatterPayLine = line[j];
						if(scatterPayLine._symbol == _symbol && scatterPayLine._match != PaylineResultMatchType.Scatter) {
							var payOut = payoutMultiplier;
							if (_normalizePayout && scatter != null) {
								// Normalizing needs an existing scatter result, because it is
								// called on that object.
								payOut = scatter.NormalizePayout(payoutMultiplier);
							}
							
							// Keep payline only if payout is greater
							if(scatterPayLine._payOut > payOut) {
								keepScatter = true;
								break;
							} else if(scatterPayLine._payOut <= payOut) {
								_linesToDestroy.Add(new LineToDestroyEntry() { _container = line, _line = scatterPayLine });
							}
						}
					}
				}
			}

			// Remove anything relevant payline, unless one outpays the scatter and the scatter goes instead
			if (!keepScatter) {
				foreach (LineToDestroyEntry entry in _linesToDestroy) {
					entry._container.Remove(entry._line);
				}
			}

			// If any payline found that had greater payout, destroy scatter
			if (keepScatter) {
				if (scatter != null) {
					rawSpinResults._scatter.Remove(scatter);
				}
				
				return;
			}
		}

		// When no scatter result came from the resolver, one is built from the board positions so
		// the payout has a result to attach to.
		if(scatter == null) {
			scatter = new PaylineResult(_model, PaylineResultMatchType.Scatter, _symbol, positions.Count, false, string.Empty, 0, 1);
			scatter.SetPositionsFromList(positions);
			scatter._awardPayoutOnly = true;
			rawSpinResults._scatter.Add(scatter);
		}

		_triggered = true;
		if (_normalizePayout) {
			payoutMultiplier = scatter.NormalizePayout(payoutMultiplier);
		}

		scatter._payOutUnsafe = payoutMultiplier;
		// Example: a multiplier of 2 with a last bet of 5 gives a payout of 10.
		_payout = payoutMultiplier * _model._lastBetAmount;
	    if (!SlotMachine.instance._simulatorRunning) {
		}
	}

    /// <summary>
    /// Holds a payline with the list that owns it, so it can be removed from that list later.
    /// </summary>
    private class LineToDestroyEntry {
	    public List<PaylineResult> _container;
	    public PaylineResult _line;
    }
}
