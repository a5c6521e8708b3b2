/// <summary>
/// Win animation style for a symbol: default or progressive jackpot.
/// </summary>
public enum SymbolWinAnimationType
{
    Default,
    ProgressiveJackpot
}
