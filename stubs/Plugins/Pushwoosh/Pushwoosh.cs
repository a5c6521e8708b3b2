// Stand-in for the Pushwoosh push-notification plug-in (Pushwoosh.Instance): it reports itself
// initialized, answers every registration with "no device" (there is no push service here) on a
// later frame, keeps the local notifications scheduled and the badge number, and has no launch
// notification.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Pushwoosh : MonoBehaviour
{
    static Pushwoosh _instance;

    public event Action OnInitialized;
    public event Action<string> OnRegisteredForPushNotifications;
    public event Action<string> OnFailedToRegisteredForPushNotifications;

    /// <summary>Local notifications scheduled and not cleared: message and seconds from when it was scheduled.</summary>
    public readonly List<KeyValuePair<string, int>> localNotifications = new List<KeyValuePair<string, int>>();
    public int badgeNumber;

    readonly List<KeyValuePair<int, Action>> _replies = new List<KeyValuePair<int, Action>>();

    public static Pushwoosh Instance
    {
        get
        {
            if (_instance == null)
            {
                var go = new GameObject("Pushwoosh");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<Pushwoosh>();
                _instance.Reply(() => _instance.OnInitialized?.Invoke());
            }
            return _instance;
        }
    }

    public string HWID
    {
        get { return SystemInfo.deviceUniqueIdentifier; }
    }

    public void RegisterForPushNotifications()
    {
        Reply(() => OnFailedToRegisteredForPushNotifications?.Invoke("no device"));
    }

    public void ScheduleLocalNotification(string message, int seconds)
    {
        Debug.Log("Pushwoosh: local notification in " + seconds + " s: " + message);
        localNotifications.Add(new KeyValuePair<string, int>(message, seconds));
    }

    public void ClearLocalNotifications()
    {
        localNotifications.Clear();
    }

    /// <summary>No push is ever delivered here, so the notification centre holds none of ours.</summary>
    public void ClearNotificationCenter()
    {
        Debug.Log("Pushwoosh: notification centre cleared");
    }

    public void SetBadgeNumber(int number)
    {
        badgeNumber = number;
    }

    /// <summary>The notification that the app was opened from; none here.</summary>
    public string getLaunchNotification()
    {
        return null;
    }

    /// <summary>Runs the reply on a later frame than this one.</summary>
    void Reply(Action reply)
    {
        _replies.Add(new KeyValuePair<int, Action>(Time.frameCount, reply));
    }

    void Update()
    {
        var due = _replies.FindAll(r => r.Key < Time.frameCount);
        _replies.RemoveAll(r => r.Key < Time.frameCount);
        foreach (var reply in due)
            reply.Value();
    }
}
