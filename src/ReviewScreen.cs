using System;
using UnityEngine;

/// <summary>
/// Asks the player to rate the game. Popped up after a big win at most once per interval, and
/// never again in this version once the player rated or said never.
/// </summary>
public class ReviewScreen : FullScreenWindow
{
    /// <summary>
    /// Set once the screen closes, so a spin that popped it up can go on.
    /// </summary>
    public static bool _finished = true;
    public static bool _popUpReview;

    private const int FIRST_INTERVAL_DAYS = 3;

    public static bool ShouldShowPopUpReviewScreen()
    {
        PersistedDataLog log = PersistedDataLog.GetLog();
        if (log == null || string.IsNullOrEmpty(GameSettings.instance._footprint.rateUs))
        {
            return false;
        }

        if (log.stopPopUpReviewThisVersion == AppVersion._VersionNumber)
        {
            return false;
        }

        return DateTime.UtcNow >= log.lastReviewAppTime.AddDays(log.currentReviewAppInterval);
    }

    public override void Start()
    {
        base.Start();

        // Each showing doubles the wait before the next pop-up.
        PersistedDataLog log = PersistedDataLog.GetLog();
        if (log != null)
        {
            log.lastReviewAppTime = DateTime.UtcNow;
            log.currentReviewAppInterval = log.currentReviewAppInterval <= 0 ? FIRST_INTERVAL_DAYS : log.currentReviewAppInterval * 2;
        }

        DoneLoading();
    }

    public void RateButtonClicked()
    {
        StopAsking();
        EtceteraAndroid.openReviewPageInPlayStore(false);
        Hide();
    }

    public void LaterButtonClicked()
    {
        Hide();
    }

    public void NeverButtonClicked()
    {
        StopAsking();
        Hide();
    }

    private void StopAsking()
    {
        PersistedDataLog log = PersistedDataLog.GetLog();
        if (log != null)
        {
            log.stopPopUpReviewThisVersion = AppVersion._VersionNumber;
        }
    }

    protected override void BeforeClose()
    {
        _popUpReview = false;
        _finished = true;
    }
}
