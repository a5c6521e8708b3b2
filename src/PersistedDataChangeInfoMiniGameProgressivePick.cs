/// <summary>
/// Progressive pick mini-game change record adding chest count and lives.
/// </summary>
public class PersistedDataChangeInfoMiniGameProgressivePick : PersistedDataChangeInfoMiniGameBase {
    public int _chestsNumber;
    public int _lives;
}
