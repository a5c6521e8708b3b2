/// <summary>
/// Coin spew styles: normal, during free spins, or reversed.
/// </summary>
public enum CoinSpewType
{
    Normal,
    FreeSpinning,
    NormalReversed
}
