using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the server's clock: RemoteSaves fetches the server time (the connection check) and sets it
/// here; from then on it runs on with the game's real-time clock. Until the first server time the
/// device's clock stands in. BrainForPausing clears _hasServerTime on a pause so it is fetched again.
/// </summary>
public class ServerTimeManager
{
    public static ServerTimeManager instance;

    public bool _hasServerTime;

    private DateTime _serverTimeUtc = DateTime.UtcNow;
    private float _receivedAt = Time.realtimeSinceStartup;
    private readonly List<Action> _onSetServerTime = new List<Action>();

    public ServerTimeManager()
    {
        instance = this;
    }

    public void SetServerTime(DateTime serverTimeUtc)
    {
        _serverTimeUtc = serverTimeUtc.ToUniversalTime();
        _receivedAt = Time.realtimeSinceStartup;
        _hasServerTime = true;

        // Each callback runs once, on the first server time after it was added.
        List<Action> callbacks = new List<Action>(_onSetServerTime);
        _onSetServerTime.Clear();
        foreach (Action cb in callbacks)
        {
            cb();
        }
    }

    /// <summary>
    /// cb runs once: at once when the server time is known, else when it arrives.
    /// </summary>
    public void AddOnSetServerTimeCb(Action cb)
    {
        if (_hasServerTime)
        {
            cb();
        }
        else
        {
            _onSetServerTime.Add(cb);
        }
    }

    /// <summary>
    /// The server's time now, in UTC: the last server time run on. Before the first one, the
    /// device's clock stands in; while none is known a warning is logged unless warnIfNotSet is false.
    /// </summary>
    public DateTime GetServerTimeUtcNow(bool warnIfNotSet = true)
    {
        if (!_hasServerTime && warnIfNotSet)
        {
            FC.Debug.LogWarning("ServerTimeManager: no server time at the moment; the last known time runs on");
        }

        return _serverTimeUtc.AddSeconds(Time.realtimeSinceStartup - _receivedAt);
    }

    /// <summary>
    /// The server's time in the device's time zone (Kind Local): the daily gift's days run from local midnight.
    /// </summary>
    public DateTime GetServerTimeLocal(bool warnIfNotSet = true)
    {
        return GetServerTimeUtcNow(warnIfNotSet).ToLocalTime();
    }
}
