/// <summary>
/// Target platforms, with Test first at value zero.
/// </summary>
public enum PlatformType
{
    Test,
    iOS,
    Android,
    Web,
    AndroidWeb,
    AndroidAmazon
}
