/// <summary>
/// Overlay replacement modes: none, special or payline.
/// </summary>
public enum OverlayReplacementType
{
    None,
    Special,
    Payline
}
