/// <summary>
/// Top-level game state: lobby (0) or slot machine (1).
/// </summary>
public enum GameState
{
    Lobby,
    SlotMachine
}
