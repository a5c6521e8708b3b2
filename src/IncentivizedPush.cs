using System;

/// <summary>
/// The lobby's offer, to a player who turned notifications off, to turn them back on so they hear
/// when their bonus is ready. Shown at most MAX_SHOWS times and, when asked to wait, a day apart
/// (force skips these limits). Turning them on registers the device for push notifications. What
/// was shown and answered is kept in the log.
/// </summary>
public static class IncentivizedPush
{
    public enum IncentivizedPushStatus
    {
        NotShown,
        Shown,
        Accepted,
        Declined
    }

    private const int MAX_SHOWS = 3;
    private static readonly TimeSpan SHOW_INTERVAL = TimeSpan.FromDays(1);

    /// <summary>
    /// True when the offer was shown.
    /// </summary>
    public static bool TryShow(bool force, bool waitInterval)
    {
        PersistedDataLog log = PersistedDataLog.GetLog();
        if (log == null)
        {
            return false;
        }

        if (!force)
        {
            if (log.notifications || log.incPuStatus == IncentivizedPushStatus.Accepted || log.incPuSeenCount >= MAX_SHOWS)
            {
                return false;
            }
            if (waitInterval && DateTime.UtcNow - log.incPuSeenTime < SHOW_INTERVAL)
            {
                return false;
            }
        }

        log.incPuSeenCount++;
        log.incPuSeenTime = DateTime.UtcNow;
        log.incPuStatus = IncentivizedPushStatus.Shown;

        DownloadingAndErrorDialog.ShowDialog(DownloadingAndErrorDialog.DialogState.GenericErrorTwoButtons, "incentivized push",
            null, null, "Turn on notifications to hear when your free bonus is ready!", "Don't miss a bonus", false, false,
            "Not Now", "Turn On",
            delegate
            {
                log.incPuStatus = IncentivizedPushStatus.Declined;
                DataPersister.instance.SaveData();
            },
            delegate
            {
                log.incPuStatus = IncentivizedPushStatus.Accepted;
                log.notifications = true;
                DeviceNotifs.RegisterForPushNotifications();
                DataPersister.instance.SaveData();
            });
        return true;
    }
}
