/// <summary>
/// Symbol tiers, ordered low, mid and high as 0 to 2.
/// </summary>
public enum SymbolType
{
    Low,
    Mid,
    Hi
}
