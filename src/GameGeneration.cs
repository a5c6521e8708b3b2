/// <summary>
/// Game generation families, numbered from 0 in declared order.
/// </summary>
public enum GameGeneration
{
    SlotsVacation,
    BBC,
    Classic,
    Lights,
    Sega
}
