/// <summary>
/// A forced win: the win type asked for (_fromWin) and the one to produce (_toWin), with the
/// argument some types take (a count, a reel or a multiplier, and a symbol).
/// </summary>
[System.Serializable]
public class ForcedWinOverride
{
    public ForcedWinType _fromWin;
    public ForcedWinType _toWin;
    public int _argInt;
    public SymbolValue _argSymbolValue = SymbolValue.None;

    public override string ToString()
    {
        return string.Format("{0} -> {1} ({2}, {3})", _fromWin, _toWin, _argInt, _argSymbolValue);
    }
}
