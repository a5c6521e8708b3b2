/// <summary>
/// Special theme ids counting up from -9, so None is -1 and END_ENUM is 0.
/// </summary>
public enum SlotMachineThemeType
{
    Promos = -9,
    Tournamjents,
    Blackack,
    BonusWheel,
    TestSmall,
    TestBig,
    Global,
    SpewManager,
    None,
    END_ENUM
}
