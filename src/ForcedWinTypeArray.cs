/// <summary>
/// Four forced win kinds, BigWin through Win, numbered 0 to 3.
/// </summary>
public enum ForcedWinTypeArray
{
    BigWin,
    Scatter,
    Bonus,
    Win
}
