/// <summary>
/// Memory tiers: Auto first, then Minimum, Medium and Maximum.
/// </summary>
public enum MemoryTier
{
    Auto,
    Minimum,
    Medium,
    Maximum
}
