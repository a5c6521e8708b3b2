using System;
using UnityEngine;

/// <summary>
/// The lobby's rate-us button: once the player has been asked to rate (the review screen has
/// shown), it shows until the player has rated this version, and opens the review screen.
/// </summary>
public class ReviewButtonLobby : MonoBehaviour
{
    public bool ShouldShowButton()
    {
        PersistedDataLog log = PersistedDataLog.GetLog();
        return log != null && log.lastReviewAppTime != DateTime.MinValue && log.stopPopUpReviewThisVersion != AppVersion._VersionNumber;
    }

    public void ButtonClicked()
    {
        UiManager.instance.ShowReviewScreen(false);
    }
}
