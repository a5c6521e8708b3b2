/// <summary>
/// Validating message base for save files, supplying a GUID and save info.
/// </summary>
public abstract class PersistedDataSaveFile : ValidatingMessage {
    public abstract string GetGuid();
    public abstract string GetSaveInfo();
    protected PersistedDataSaveFile() { }
}
