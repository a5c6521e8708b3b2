/*
 * Wraps the Pushwoosh push and local notification calls and reports the outcomes as tracking
 * events. Init subscribes to the plugin's events. A registration success stores the token, and
 * both success and failure upload at most one tracking event per run. A 60-second timeout reports
 * failure when no answer arrives. On resume and plugin initialization, the launch notification's
 * payload is uploaded as a click event with the player's first name masked, and is deferred until
 * the data layer exists. The CustomStartup component removes itself as soon as it wakes.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class CustomStartup : MonoBehaviour {

	void Awake () {
		Destroy(this);
	}

}

public static class DeviceNotifs {

  static bool _sentSuccessTrackingEvent;
  static bool _sentFailTrackingEvent;
  public static string _pushToken;

  /// <summary>
  /// Set by either registration callback. The timeout coroutine reads it to decide whether to
  /// report failure.
  /// </summary>
  static bool _registeredForPushResponse = false;

  public static void Init() {
    Pushwoosh.Instance.OnInitialized += OnInitialized;
    Pushwoosh.Instance.OnRegisteredForPushNotifications += RegisteredForPushSuccess;
    Pushwoosh.Instance.OnFailedToRegisteredForPushNotifications += RegisteredForPushFail;
  }

  public static void RegisterForPushNotifications() {
    // The timeout coroutine runs on the UI manager because a static class cannot start coroutines.
    UiManager.instance.StartCoroutine(RegisteredForPushTimeout());

    Pushwoosh.Instance.RegisterForPushNotifications();
  }

  static void OnInitialized() {
    ZENLANIX.Debug.Log("DeviceNotifs: OnInitialized!");
    OnResumeFromPause();
  }

  static void RegisteredForPushSuccess(string token) {
    _pushToken = token;
    _registeredForPushResponse = true;

    // The token is updated on every success, but the tracking event and the tracking-data upload
    // happen only for the first one.
    if(_sentSuccessTrackingEvent) return;
    _sentSuccessTrackingEvent = true;
    
    ZENLANIX.Debug.LogFormat("DeviceNotifs: RegisteredForPushSuccess! token({0}) HWID({1})", token, Pushwoosh.Instance.HWID);
    TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel) {
      sub1 = TrackingEventSub1.notification_register,
      sub6 = TrackingEventSub6.success.ToString(),
      txt_val = string.Format("{0},{1}", token, Pushwoosh.Instance.HWID)
    }, true);
    RemoteSaves.instance.UploadUserTrackingData();
  }

  /// <summary>
  /// Failed to register us for push notifications
  /// </summary>
  /// <param name="error">Error.</param>
  public static void RegisteredForPushFail(string error) {
    ZENLANIX.Debug.Log("RegisterForPushFail: " + error);
    _registeredForPushResponse = true;

    // Only the first failure is tracked, whether it comes from the plugin or from the timeout.
    if(_sentFailTrackingEvent) return;
    _sentFailTrackingEvent = true;

    TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel) {
      sub1 = TrackingEventSub1.notification_register,
      sub6 = TrackingEventSub6.fail.ToString()
    }, true);
  }

  public static void ClearNotificationsAndBadge() {
    Pushwoosh.Instance.ClearNotificationCenter();
    Pushwoosh.Instance.ClearLocalNotifications();
    Pushwoosh.Instance.SetBadgeNumber(0);
  }

  static int GetBadgeCount() {
    int res = 0;
    return res;
  }

  public static void ScheduleLocalNotification(string msg, int secondsUntilNotif) {
    Pushwoosh.Instance.ScheduleLocalNotification(msg, secondsUntilNotif);
  }

  static IEnumerator RegisteredForPushTimeout() {
    yield return new WaitForSeconds(60.0f);
    // Reports failure only when neither callback has answered within the minute.
    if(_registeredForPushResponse == false) {
      RegisteredForPushFail("timeout");
    }
  }

  static IEnumerator OnGotLaunchOptionsCor(string payload) {
    yield return new WaitForSeconds(5.0f);
    // Checks every five seconds until loading finishes, then handles the payload again.
    while(Brain.FullyLoaded == false) {
      yield return new WaitForSeconds(5.0f);
    }
    OnGotLaunchOptions(payload);
  }

  public static void OnGotLaunchOptions(string payload) {
    if(string.IsNullOrEmpty(payload)) {
      return;
    }

    ZENLANIX.Debug.Log("OnGotLaunchOptions: " + payload);

    // Without the data layer, the payload is deferred through a coroutine on Brain. If Brain is
    // also missing, the payload is dropped.
    if(DataPersister.instance == null) {
      // The singleton still needs to init, so we need to do this async'ly
      if(Brain.instance == null) {
        ZENLANIX.Debug.LogError("OnGotLaunchOptions: Brain.instance was null!");
        return;
      }
      Brain.instance.StartCoroutine(OnGotLaunchOptionsCor(payload));
    }
    else {
      string msg = null;

      // Parse the msg out of the payload
      var payloadDict = Facebook.MiniJSON.Json.Deserialize(payload) as Dictionary<string, object>;
      if(payloadDict != null) {
        object tmp = null;
        if(payloadDict.TryGetValue("title", out tmp)) {
          if(tmp != null && tmp is string) {
            msg = tmp as string;
            ZENLANIX.Debug.Log("OnGotLaunchOptions: parsed msg from payload: " + msg);
          }
        }
      }

      // replace the users real name in the payload so we don't send that
      if(string.IsNullOrEmpty(DataPersister.instance._FirstName) == false) {
        // Every occurrence of the first name becomes the literal FirstName. For example, "Ana,
        // spin now" becomes "FirstName, spin now".
        payload = payload.Replace(DataPersister.instance._FirstName, "FirstName");
        if(msg.IsNotEmpty()) {
          msg = msg.Replace(DataPersister.instance._FirstName, "FirstName");
        }
      }
      
      TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel) {
        sub1 = TrackingEventSub1.notification,
        txt_val = payload,
        sub5 = msg,
        sub6 = TrackingEventSub6.click.ToString(),
        cnt = 1.0D
      }, true);
    }
  }

  internal static void OnResumeFromPause() {
    // A null or empty launch notification is ignored by OnGotLaunchOptions.
    var notification = Pushwoosh.Instance.getLaunchNotification();
    OnGotLaunchOptions(notification);
  }

  internal static void ClearNotifs() {
    ClearNotificationsAndBadge();
  }
}
