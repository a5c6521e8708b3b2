/// <summary>
/// Kinds of free spin selection, with None as the zero default.
/// </summary>
public enum FreeSpinSelectionType
{
    None,
    BonusPrize,
    Multiplier,
    StaticScreen,
    Generic
}
