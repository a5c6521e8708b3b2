/// <summary>
/// Change record holding one checksum string, processed synchronously.
/// </summary>
public class PersistedDataChangeInfoChecksum: PersistedDataChangeInfoBase {
	public string _checksum;

    public PersistedDataChangeInfoChecksum() {
        _isAsync = false;
    }
}
