/// <summary>
/// Pachinko mini-game change record adding the total win.
/// </summary>
public class PersistedDataChangeInfoMiniGamePachinko : PersistedDataChangeInfoMiniGameBase {
    const int countOfBalls = 10;
	public double _totalWin;
}
