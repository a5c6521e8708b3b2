/// <summary>
/// Win outcome condition for a reel spin, with DontCare as zero.
/// </summary>
public enum ReelSpinWinTypeEnum
{
    DontCare,
    Win,
    DontWin,
    FourOfAKind,
    FiveOfAKind,
    ThreeOfAKind,
    WinWithSymbol,
    WonBonusGame,
    TwoOfAKind,
    WonFeature,
    BigWin
}
