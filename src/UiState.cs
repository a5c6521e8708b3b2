/// <summary>
/// Which main screen or full-screen window the UI is showing.
/// </summary>
public enum UiState
{
    Lobby,
    SlotMachine,
    FullScreenWindow,
    None
}
