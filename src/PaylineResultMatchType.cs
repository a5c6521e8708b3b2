/// <summary>
/// How a payline result matched: none, scatter or in a row.
/// </summary>
public enum PaylineResultMatchType
{
    None,
    Scatter,
    InARow
}
