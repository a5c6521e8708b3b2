/// <summary>
/// Starts a session in the saved data: records the app version that runs it and counts it.
/// </summary>
public class PersistedDataChangeInfoSetAppVersion : PersistedDataChangeInfoBase
{
    public static void Commit(PersistedData data)
    {
        data.appVersion = AppVersion.fullVersion;
        data.numSessions++;
    }
}
