/// <summary>
/// Reel spin movement styles, numbered in declared order, so None is 11.
/// </summary>
public enum ReelSpinMovement
{
    Rumble,
    Normal,
    Reverse,
    BreatheUp,
    Nudge,
    ReverseNudge,
    Sync,
    Cascading,
    BounceStop,
    ReverseSync,
    ReverseCascade,
    None,
    ReverseBounceStop,
    Constant
}
