using System.Collections.Generic;

/// <summary>
/// One win of a spin: a symbol (or group) matched count times, in a row on a payline or anywhere on
/// the board (scatter), and what it pays as a multiple of the bet. _symbolPositions[i] is the row
/// of the i-th symbol and _reelPositions[i] its reel; ways and island wins also list every cell in
/// _realSymbolPositions.
/// </summary>
public class PaylineResult
{
    public PaylineResultMatchType _match;
    public SymbolValue _symbol;
    public int _count;
    public string _groupName;
    public int _paylineId;
    public int _multiplier;
    public bool _isScatterOnPayline;
    /// <summary>
    /// Pays its payout but triggers nothing (no free spins or bonus game for its symbol).
    /// </summary>
    public bool _awardPayoutOnly;
    public int[] _symbolPositions = new int[0];
    public int[] _reelPositions = new int[0];
    public List<SymbolPosition> _realSymbolPositions = new List<SymbolPosition>();
    /// <summary>
    /// The payline's symbols, to count the substitutes that made this win.
    /// </summary>
    public SlotMachineSpinResolverModel.ProcessPaylineData _processPaylineData;

    private double __payOut;

    public PaylineResult(SlotMachineModel model, PaylineResultMatchType match, SymbolValue symbol, int count, bool isScatterOnPayline, string groupName, int paylineId, int multiplier)
    {
        _match = match;
        _symbol = symbol;
        _count = count;
        _isScatterOnPayline = isScatterOnPayline;
        _groupName = groupName;
        _paylineId = paylineId;
        _multiplier = multiplier;
    }

    /// <summary>
    /// The pay as a multiple of the bet, with its multipliers applied.
    /// </summary>
    public double _payOut
    {
        get { return __payOut; }
        set { __payOut = value; }
    }

    /// <summary>
    /// Replaces the pay outright, whatever the table and the multipliers gave.
    /// </summary>
    public double _payOutUnsafe
    {
        set { __payOut = value; }
    }

    public void SetPositionsFromList(List<SymbolPosition> positions)
    {
        _symbolPositions = new int[positions.Count];
        _reelPositions = new int[positions.Count];
        for (int i = 0; i < positions.Count; i++)
        {
            _symbolPositions[i] = positions[i]._position;
            _reelPositions[i] = positions[i]._reel;
        }
    }

    /// <summary>
    /// A pay chosen by the number of symbols on the board, scaled to the symbols this result counts:
    /// a pay for 6 scatters on a result that counts 5 of them pays 5/6 of it.
    /// </summary>
    public double NormalizePayout(double payout)
    {
        if (_symbolPositions.Length <= _count)
        {
            return payout;
        }
        return payout * _count / _symbolPositions.Length;
    }
}
