using UnityEngine;

/// <summary>
/// The lobby's rate-us button: it shows until the player has rated this version.
/// </summary>
public class ReviewButtonLobby : MonoBehaviour
{
    public bool ShouldShowButton()
    {
        PersistedDataLog log = PersistedDataLog.GetLog();
        return log != null && log.stopPopUpReviewThisVersion != AppVersion._VersionNumber;
    }
}
