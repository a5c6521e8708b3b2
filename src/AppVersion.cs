using UnityEngine;

/// <summary>
/// The version of this build: the app's version from the player settings (major.minor), the client
/// version number that server messages carry, and the build date.
/// </summary>
public static class AppVersion
{
    public const int _VersionNumber = GameConsts.GAME_CLIENT_VERSION;
    public const int buildDateInt = 20260801;

    public static string BaseVersion
    {
        get { return Application.version; }
    }

    public static string fullVersion
    {
        get { return string.Format("{0}.{1} ({2})", BaseVersion, _VersionNumber, buildDateInt); }
    }
}
