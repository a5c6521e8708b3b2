/// <summary>
/// Result of a persisted change: success, error texts, change id and count.
/// </summary>
public class PersistedDataChangeResult {
    public bool _success;
    public string _clientError;
    public string _internalError;
    public ulong _changeId;
    public int _numChanges;
}
