/// <summary>
/// Resolution scale choices; OneX, TwoX and FourX hold values 1, 2 and 4.
/// </summary>
public enum PlatformResolutionPlatform
{
    AutoDetect,
    OneX,
    TwoX,
    FourX = 4
}
