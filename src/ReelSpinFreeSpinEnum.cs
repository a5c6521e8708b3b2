/// <summary>
/// Free spin condition for a reel spin, with DontCare as zero.
/// </summary>
public enum ReelSpinFreeSpinEnum
{
    DontCare,
    FreeSpinning,
    NotFreeSpinning,
    WonFreeSpins,
    WonMoreFreeSpins
}
