using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's side of the Adjust attribution service: the milestone events it reports, their
/// tokens (GameConsts.ADJUST_EVENTS), and the device's ids that go with the startup event.
/// </summary>
public static class AdjustExtension
{
    public enum EventTokenIndex
    {
        spin1,
        spin10,
        spin20,
        spin50,
        spin100,
        level2,
        level3,
        level5,
        level7,
        level10,
        level15,
        level20,
        betlevel1,
        betlevel2,
        betlevel3,
        betlevel4,
        betlevel5
    }

    // This device has no advertising id: no ad services run here.
    public static string AdvertisingId
    {
        get { return string.Empty; }
    }

    public static string AndroidId
    {
        get { return SystemInfo.deviceUniqueIdentifier; }
    }

    /// <summary>
    /// The event's token, or null when none is set up.
    /// </summary>
    public static string GetAdjustToken(EventTokenIndex ev)
    {
        string token;
        if (GameConsts.instance != null && GameConsts.instance.ADJUST_EVENTS.TryGetValue(ev, out token))
        {
            return token;
        }
        return null;
    }
}
