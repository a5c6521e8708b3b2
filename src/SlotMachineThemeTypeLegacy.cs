/// <summary>
/// Legacy theme ids: special entries are negative, down to Promos2 at -10, playable themes run 0 to
/// 11, and END_ENUM is 12.
/// </summary>
public enum SlotMachineThemeTypeLegacy
{
    Promos2 = -10,
    Promos = -9,
    Tournaments = -8,
    Blackjack = -7,
    BonusWheel = -6,
    TestSmall = -5,
    TestBig = -4,
    Global = -3,
    TreasureChest = -2,
    None = -1,
    Alladin = 0,
    LittleMermaid = 1,
    SherlockHolmes = 2,
    PeterPan = 3,
    AliceInWonderland = 4,
    KingArthur = 5,
    GoldenDragons = 6,
    Buffalo = 7,
    Zeus = 8,
    Dracula = 9,
    Oz = 10,
    LifeOfPi = 11,
    END_ENUM = 12
}
