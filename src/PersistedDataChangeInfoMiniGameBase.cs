/// <summary>
/// Mini-game changes are sent asynchronously.
/// </summary>
public class PersistedDataChangeInfoMiniGameBase : PersistedDataChangeInfoBase {
	public double _lastBetAmount;
	public bool _inTournament;
	public Tournament _tournamentData;	//_tournamentData could be null if active tournament could was totally wrong
	public string _theme;

	public PersistedDataChangeInfoMiniGameBase() {
		_isAsync = true;
	}
}
