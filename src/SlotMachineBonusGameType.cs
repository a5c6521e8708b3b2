/// <summary>
/// Bonus game kinds, from OldBonus at zero through Wheel at six.
/// </summary>
public enum SlotMachineBonusGameType
{
    OldBonus,
    Pachinko,
    WhackAMole,
    PeterPan,
    ProgressivePick,
    GenericMinigame,
    Wheel
}
