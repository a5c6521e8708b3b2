/// <summary>
/// Change record holding the music and sound option flags.
/// </summary>
public class PersistedDataChangeInfoModifyOptions: PersistedDataChangeInfoBase {
	public bool _music;
	public bool _sounds;

	public PersistedDataChangeInfoModifyOptions() {
		_isAsync = false;
	}
}
