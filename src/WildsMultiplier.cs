using System.Collections.Generic;

/// <summary>
/// Wins made with a wild pay more: in-a-row wins holding the wild as a substitute are multiplied by
/// _multiplier, or by _freeSpinsMultiplier while free spins remain. ConsistentWildMultipliers applies
/// it before the best result on each payline is picked.
/// </summary>
public sealed class WildsMultiplier : CustomMechanics
{
    public SymbolValue _wildSymbol = SymbolValue.Hi_Wild;
    public int _multiplier = 2;
    public int _freeSpinsMultiplier = 2;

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
                if (result._match != PaylineResultMatchType.InARow)
                {
                    continue;
                }
                int wilds = result._isScatterOnPayline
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
