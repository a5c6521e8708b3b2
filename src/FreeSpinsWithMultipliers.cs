/*
 * Multiplies each payline win of a free spin by a value drawn at random from the chosen option's
 * set. Init reads the saved option text from the generic key-value store, falls back to x2x3x5,
 * turns it into _values and subscribes to the model's hook that runs before best payline results
 * are chosen; Unload removes that handler.
 */
using System.Collections.Generic;

/// <summary>
/// Free spins whose payline wins are multiplied by one of three multipliers, drawn each spin from the
/// set the player picked on the start screen (x2x3x5: 2, 3 or 5), which is saved for a restart.
/// </summary>
public sealed class FreeSpinsWithMultipliers : CustomMechanics
{
    public enum Multipliers
    {
        x2x3x5,
        x3x5x8,
        x5x8x10,
        x8x10x15,
        x10x15x30
    }

    private int[] _values;

    protected override void Init()
    {
        string text;
        Multipliers option = Multipliers.x2x3x5;
        if (_brain.GetGenericKeyValueCollection().TryGetValue(PersistedDataChangeInfoCustomFreeSpinsMultiplier.BETWEEN_SPINS_OPTION_KEY, out text))
        {
            HelperMethods.TryParseEnum(text, out option, true);
        }
        SetStartingOption(option);
        _model.OnBeforeDetermineBestResultOnPayline += OnBeforeDetermineBestResultOnPayline;
    }

    public override void Unload()
    {
        _model.OnBeforeDetermineBestResultOnPayline -= OnBeforeDetermineBestResultOnPayline;
    }

    public void SetStartingOption(Multipliers option)
    {
        // The option's name is split on 'x' with empty entries dropped, so x5x8x10 gives {5, 8,
        // 10}; every member name must keep this form.
        _values = System.Array.ConvertAll(option.ToString().Split(new[] { 'x' }, System.StringSplitOptions.RemoveEmptyEntries), int.Parse);
    }

    private void OnBeforeDetermineBestResultOnPayline(SymbolSpriteData[][] board, SlotMachineSpinResolverModel.RawSpinResults rawSpinResults)
    {
        // Outside free spins, or with a free spin count of zero, wins are left as they are.
        if (!_model._isFreeSpinningOrWonFreeSpins || _model._freeSpinCnt == 0)
        {
            return;
        }

        // One draw per spin, so every payline result of that spin gets the same multiplier.
        int multiplier = _values[(int)_brain._secureRnd.Range(0, _values.Length)];
        foreach (List<PaylineResult> line in rawSpinResults._paylines)
        {
            if (line == null)
            {
                continue;
            }
            foreach (PaylineResult result in line)
            {
                // Payout and the result's own multiplier are both scaled: a payout of 40 at
                // multiplier 1 with a draw of 3 becomes 120 at multiplier 3.
                result._payOut *= multiplier;
                result._multiplier *= multiplier;
            }
        }
    }
}
