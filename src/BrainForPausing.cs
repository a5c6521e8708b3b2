/*
 * Handles the app being paused, resumed and quit. On pause it posts any active tournament score,
 * saves data, reschedules local notifications and adds the foreground minutes to a running session
 * total. On resume it drops cached server time, reports a finished session after 30 or more
 * minutes away, runs registered back-from-pause callbacks and restarts music. While the game is
 * fully loaded it also samples frame rate one minute at a time and uploads each result. Pause and
 * quit handling stays inactive until AfterLoaded has run and one more frame has passed.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BrainForPausing: MonoBehaviour {
  

	/// <summary>
	/// Assigned in Awake, overwriting any earlier instance.
	/// </summary>
	public static BrainForPausing instance = null;
  private event Action _backFromPauseEvent;

  /// <summary>
  /// Length of each frame-rate sample in seconds. StartFpsTimer also multiplies its random wait
  /// range by it, so a range of (0.75, 1.0) means a wait of 45 to 60 seconds.
  /// </summary>
  private const float _fpsRecordingDuration = 60.0f;
  /// <summary>
  /// Lower bound in seconds, 30 minutes, for bonus reminders. CreateLocalNotifications and
  /// ScheduleBonusWheelNotifForTime raise any shorter wait to this.
  /// </summary>
  private const int MINIMUM_DELAY_FOR_NOTIFICATION = 1800;

  /// <summary>
  /// Becomes true one frame after AfterLoaded, through DelayedStart. OnApplicationPause and
  /// OnApplicationQuit skip their saving and tracking until then.
  /// </summary>
  private bool _loaded;
  public DateTime _backgroundedTime;
  public DateTime _sessionStartTime;
  /// <summary>
  /// Foreground minutes added up across pauses. It is uploaded and reset to zero on a resume after
  /// 30 or more minutes away, and uploaded again on quit.
  /// </summary>
  public double _sessionTime;

  /// <summary>
  /// Frame counter and time window for the current sample. They mean something only while
  /// _recording is true.
  /// </summary>
  int _frames;
  float _fpsStopTime;
  float _fpsStartTime;
  private bool _recording;

  /// <summary>
  /// Set at the start of OnApplicationQuit, even when loading never finished.
  /// </summary>
  public static bool _appIsQuitting;

  /// <summary>
  /// Filled by CreateNotifShuffleBags from tuning data. Both stay null until downloaded tuning data
  /// has arrived.
  /// </summary>
  URandom.ShuffleBagCollection<string> _playNotifs;
  URandom.ShuffleBagCollection<string> _chestNotifs;
  /// <summary>
  /// When true, ScheduleLocalNotification replaces every delay with a random value from 15 up to 60
  /// seconds.
  /// </summary>
  public static bool _testNotifs = false;

  void Start() {
    _sessionStartTime = System.DateTime.UtcNow;
    _sessionTime = 0;
    // The first sample begins 45 to 60 seconds after loading completes.
    StartCoroutine(StartFpsTimer(0.75f, 1.0f));

    // Don't ever run in background, this way we don't get a virtual frame on app pause/resume
    Application.runInBackground = false;
  }

  void Awake() {
    instance = this;

    // Subscribes the push notification handlers before Start runs.
    DeviceNotifs.Init();
  }

  /// <summary>
  /// Waits until the end of the frame in which AfterLoaded started it, then enables pause and quit
  /// handling.
  /// </summary>
  IEnumerator DelayedStart() {
    yield return new WaitForEndOfFrame();
    _loaded = true;
  }

  void Update(){
    // Nothing is counted until loading completes, which matches the wait in StartFpsTimer.
    if(!Brain._fullyLoaded) return;

    if(_recording) {
      _frames++;

      if(Time.time >= _fpsStopTime) {
        // Average fps is the frames counted divided by the elapsed unscaled seconds. For example,
        // 1800 frames over 60 seconds gives 30.
        var fps = _frames/(Time.unscaledTime - _fpsStartTime);
        // sub3 records the current UI state. sub4 holds the theme id only when that state is the
        // slot machine and its theme config is loaded; otherwise it is an empty string.
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug) {
          sub1 = TrackingEventSub1.frame_rate,
          sub3 = UiManager.instance._state.ToString(),
          sub4 = UiManager.instance._state == UiState.SlotMachine && SlotMachine.instance != null && SlotMachine.instance._themeConfig != null ? SlotMachine.instance._themeId : string.Empty,
          val = fps,
          cnt = 1.0,
        }, true);

        // Stops counting and schedules the next sample 60 to 120 seconds later, so samples keep
        // repeating while the component runs.
        _recording = false;
        _frames = 0;
        StartCoroutine(StartFpsTimer(1.0f, 2.0f));
      }
    }
  }

  public void AddBackFromPauseCallback(System.Action callback) {
    // Removing before adding means registering the same delegate twice still calls it only once
    // per resume.
    _backFromPauseEvent -= callback;
    _backFromPauseEvent += callback;
  }

  public void RemoveBackFromPauseCallback(System.Action callback) {
    _backFromPauseEvent -= callback;
  }

  IEnumerator StartFpsTimer(float minWait, float maxWait) {
    // wait until the brain is fully loaded before recording frame rates
    while(!Brain._fullyLoaded) {
      // Checks once per frame.
      yield return 1;
    }

    // Pick a random point in the first or second minute to start recording fps
    yield return new WaitForSeconds(UnityEngine.Random.Range(minWait, maxWait) * _fpsRecordingDuration);

    _recording = true;
    // Both stamps come from unscaled time, and the stop stamp is one sample length after the
    // start.
    _fpsStartTime = Time.unscaledTime;
    _fpsStopTime = Time.unscaledTime + _fpsRecordingDuration;
  }

  void OnApplicationPause(bool paused) {
    ZENLANIX.Debug.Log("Brain.OnApplicationPause: " + paused);

    // This runs before the loaded checks, so it happens on any resume where Brain exists and the
    // resume flag is set.
    if(Brain.instance != null && !paused && CUDLR.Server.EnableOnResume) Brain.instance.SetupCudlr(0.0f);

    if(!Application.isPlaying) return;
    if(!Brain.FullyLoaded) return;
    if(!_loaded) return;

    // Throw out cached server time on pause/resume
    ServerTimeManager.instance._hasServerTime = false;

    if(paused) {
      // Save so player doesn't lose progress
      if (TournamentDataManager.instance.TournamentActive(true))
      {
        TournamentDataManager.instance.PostTournamentScore(false, false);
      }          
      DataPersister.instance.SaveData(saveToCloudIfPossible:true);

      // The reminders follow the state the player leaves the app in (bonus time, tournament, notifications option)
      CreateLocalNotifications();

      // Track how long we're backgrounded for
      _backgroundedTime = DateTime.UtcNow;

      // Adds the minutes since the current session segment began. For example, a segment started
      // at 10:00 and paused at 10:25 adds 25.
      _sessionTime += _backgroundedTime.Subtract(_sessionStartTime).TotalMinutes;

      // Set this so the next time we resume, we'll have a new session started at that time
      _sessionStartTime = _backgroundedTime;

      if(SlotMachine.instance != null)
        SlotMachine.instance.OnPause();
      // Sends queued tracking events right away instead of waiting for a later send.
      TrackingEventManager.SendNow();

    } else {
      IAPManager.instance.OnResumePause();
      DeviceNotifs.OnResumeFromPause();

      // User has been away long enough to justify a "new session"?
      var now = DateTime.UtcNow;
      // _backgroundedTime is set only on a handled pause. Without one, it keeps DateTime's default
      // value, so the gap is huge and counts as a new session.
      var backgroundedTime = now.Subtract(_backgroundedTime);
      var totalMinutesAway = backgroundedTime.TotalMinutes;

      // Was at least 30 min since a session, so record it
      if(totalMinutesAway >= 30.0f) {

        // At 30 or more minutes away, the previous session ends: its accumulated minutes are
        // uploaded and the total starts again at zero.
        PersistedDataChangeInfoSetAppVersion.Commit(DataPersister.instance._data);

        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.session) {
          sub1 = TrackingEventSub1.session_complete,
          val = (float)_sessionTime,
          cnt = 1.0D
        }, true);
        _sessionTime = 0;

        if (PromoManager.instance != null)
        {
          PromoManager.RefreshPromos();
        }
      }

      SocialNetworkFacebook.OnResumeFromPause();

      if(totalMinutesAway >= 10.0f) {
        RemoteSaves.instance._nextGiftCheckTime = 0;  // Reset remote saves to grab a gift on resume 
      }

      // The resume time starts a new foreground segment, which the next pause adds to
      // _sessionTime.
      _sessionStartTime = now;

      RemoteSaves.instance.CheckConnection(null);

      // Stopping by name first keeps only one ResumeMusic coroutine running after quick pause and
      // resume cycles. Stopping by name works here because the coroutine is started by name.
      StopCoroutine("ResumeMusic");
      StartCoroutine("ResumeMusic");

      // Callbacks run after the session bookkeeping, and data is saved again after them.
      if (_backFromPauseEvent != null)
      {
        _backFromPauseEvent();
      }
      
      DataPersister.instance.SaveData(saveToCloudIfPossible:true);
    }
  }

  /// <summary>
  /// Waits three frames and then one more second before resuming music.
  /// </summary>
  IEnumerator ResumeMusic() {
    yield return 1;
    yield return 1;
    yield return 1;
    yield return new WaitForSeconds(1.0f);
    MusicController.instance.ResumeMusic();
  }

  void OnApplicationQuit(){
    _appIsQuitting = true;
    // The saves and the session upload below need a completed load, unlike the quitting flag
    // above.
    if(!_loaded) return;

    if (TournamentDataManager.instance != null && TournamentDataManager.instance.TournamentActive(true))
    {
      TournamentDataManager.instance.PostTournamentScore(false, false);
    }
    if (SlotMachine.instance != null)
    {
      SlotMachine.instance.SaveData();
    }
    DataPersister.instance.SaveData(saveToCloudIfPossible:true);

    // Adds the final foreground segment before uploading the session total.
    _sessionTime += DateTime.UtcNow.Subtract(_sessionStartTime).TotalMinutes;
    TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.session) {
      sub1 = TrackingEventSub1.session_complete,
      val = (float)_sessionTime,
      cnt = 1.0D
    }, true);
    TrackingEventManager.SendNow();  // Manually call send, otherwise the app will close before the event upload
  }

  /// <summary>
  /// Looks at the local clock hour at the given offset from now. Hours 2 through 7 count as night
  /// and all other hours as daytime. For example, at 23:00 an offset of 10800 seconds lands at
  /// 02:00, which is night.
  /// </summary>
  private bool IsDaytimeHours(int seconds)
  {
    DateTime local = DateTime.Now.AddSeconds(seconds);
    return ((local.Hour > 1) && (local.Hour < 8)) == false;
  }

  public void CreateLocalNotifications() {
    // Existing notifications are cleared first, so none from an earlier pause remain even when a
    // check below returns early.
    DeviceNotifs.ClearNotifs();

    if(TuningDataManager.instance == null) return;
    if(TuningDataManager._data == null) return;
    if(TuningDataManager.instance._tuningDataDownloaded == false) return;

    var data = PersistedDataLog.GetLog();
    // A missing log counts as notifications being on; only an explicit false opts out.
    if(data != null && !data.notifications) {
      return;
    }

    // The tournament notice is scheduled before the bonus checks, so it still goes out when the
    // chest bag is empty or missing.
    SchedulePotentialTournamentNotif();

    if(Bonus.instance != null) {
      if (_chestNotifs == null || _chestNotifs.Size == 0)
      {
        return;
      }
      var secondsUntilBonus = Bonus.instance.SecondsUntilNextBonus();
      // Bonus reminders never come sooner than 30 minutes. For example, a bonus ready in 600
      // seconds still waits 1800.
      var shortestWait = Mathf.Max(MINIMUM_DELAY_FOR_NOTIFICATION, secondsUntilBonus);
      ZENLANIX.Debug.Log(string.Format("seconds until bonus: absolute({0:N0}) withMinDelay({1:N0})", secondsUntilBonus, shortestWait));

      CreateMediumNotifs(shortestWait);
    }
  }

  /// <summary>
  /// Schedules two bonus-chest reminders and five play reminders. The chest reminders go at the
  /// bonus time and four hours later when those fall in daytime. A night-time slot moves to 08:00
  /// tomorrow, and a night-time first reminder also moves the second one to 15:00 tomorrow.
  /// </summary>
  private void CreateMediumNotifs(int secondsUntilBonus) {
    ZENLANIX.Debug.Log("Creating medium notifs!");
    var diff = DateTime.Now.Date.AddDays(1.0d).Subtract(DateTime.Now);
    // Seconds left until local midnight. For example, at 22:00 this is 7200, so midnight plus 8
    // hours is 36000 seconds ahead, which is 08:00 tomorrow.
    var secondsUntilMidnight = (int)diff.TotalSeconds;

    // well, the first 3 might annoy the player if the wheel isn't being used correctly
    if(IsDaytimeHours(secondsUntilBonus)) {
      ScheduleLocalNotification(_chestNotifs.Next(), secondsUntilBonus);
      if(IsDaytimeHours(secondsUntilBonus + 4*60*60)) {
        ScheduleLocalNotification(_chestNotifs.Next(), secondsUntilBonus + 4*60*60);
      } else {
        ScheduleLocalNotification(_chestNotifs.Next(), secondsUntilMidnight + 8*60*60);
      }
    } else {
      ScheduleLocalNotification(_chestNotifs.Next(), secondsUntilMidnight + 8*60*60);
      ScheduleLocalNotification(_chestNotifs.Next(), secondsUntilMidnight + 15*60*60);
    }

    bool daytime = false;

    int secondsAddition = (int)diff.TotalSeconds;
    if(daytime)
      secondsAddition += 24 * 60 * 60;

    // scheduled at noon or 6pm on each of the next days
    for(int i = 0; i < 5; ++i)
    {
      // minute holds an hour of the day, 12 or 18, that is turned into seconds below. Counting
      // from midnight tonight, i=0 gives noon tomorrow, i=1 gives 18:00 the day after, i=2 gives
      // noon on the third day, and so on for five days.
      int minute = 12;
      if(i % 2 != 0) minute = 18;

      int secondsPlus24h = secondsAddition + i*60*60*24;
      int secondsPlus1hPlus24hPlusRand = secondsPlus24h + minute * 60 * 60;

      if(_playNotifs == null || _playNotifs.Size == 0)
        ZENLANIX.Debug.Log("BrainForPausing.CreateMediumNotifs: _playNotifs is null or empty!");

      ScheduleLocalNotification(_playNotifs.Next(), secondsPlus1hPlus24hPlusRand);
    }
  }

  /// <summary>
  /// Sizes each bag to its source array and adds every entry, using the random generator held by
  /// Brain.instance. The bags are rebuilt on each downloaded tuning-data callback.
  /// </summary>
  private void CreateNotifShuffleBags(TuningData data)
  {
    _chestNotifs = new URandom.ShuffleBagCollection<string>(data.localBonusChestNotifs.Length, Brain.instance._rnd._rand);
    for(int i = 0; i < data.localBonusChestNotifs.Length; ++i)
    {
      _chestNotifs.Add(data.localBonusChestNotifs[i]);
    }

    _playNotifs = new URandom.ShuffleBagCollection<string>(data.localNotifs.Length, Brain.instance._rnd._rand);
    for(int i = 0; i < data.localNotifs.Length; ++i)
    {
      _playNotifs.Add(data.localNotifs[i]);
    }
  }

  /// <summary>
  /// Puts the stored first name in front and lowercases the first letter of the message. For
  /// example, the name Ana and "Come back!" become "Ana, come back!".
  /// </summary>
  private string AddFirstNameToMsg(string msg) {
    if(string.IsNullOrEmpty(DataPersister.instance._FirstName) == false) {
      msg = string.Format("{0}, {1}{2}", DataPersister.instance._FirstName, msg.Substring(0, 1).ToLower(), msg.Substring(1));
    }
    return msg;
  }

  /// <summary>
  /// Seconds from now until the given hour today, raised to at least 1800. An hour that has already
  /// passed gives a negative value, which the floor also turns into 1800.
  /// </summary>
  private void ScheduleBonusWheelNotifForTime(int hour, string notif) {
    var dt = DateTime.Now.Date.AddHours(hour);
    var diff = dt.Subtract(DateTime.Now);
    var seconds = (int)diff.TotalSeconds;
    seconds = Mathf.Max(MINIMUM_DELAY_FOR_NOTIFICATION, seconds);
    ScheduleLocalNotification(notif, seconds);
  }    

  private void SchedulePotentialTournamentNotif()
  {
    if (TournamentDataManager.instance == null) return;

    //  schedule notif for the end of a currently ongoing tournament in which the player has winnings
    if (TournamentDataManager.instance.TournamentActive(false) &&
        TournamentDataManager.instance.GetCurrentWinnings() > 0 &&
        TournamentDataManager._data != null)
    {
      // Seconds from local now until the tournament's end time. This is reached only for a
      // tournament that is still active and has winnings above zero.
      TimeSpan diff = TournamentDataManager._data.endTime.Subtract(DateTime.Now);
      string notif = "Tournament \"" + TournamentDataManager._data.displayName + "\" has ended.";
      int seconds = (int)diff.TotalSeconds;
      ScheduleLocalNotification(notif, seconds);
    }
  }

  /// <summary>
  /// Builds a countdown from days, hours, minutes and seconds, joined by colons, followed by the
  /// target local date and time. Days are left out when zero, and so are hours, even when days are
  /// present; for example, 1 day and 5 minutes 9 seconds gives "1:5:9".
  /// </summary>
  private string NotifTimeString(int secondsUntilNotif) {
    var notifTime = DateTime.Now.AddSeconds(secondsUntilNotif);

    var diff = notifTime.Subtract(DateTime.Now);
    int days = diff.Days;
    int hours = diff.Hours;
    int mins = diff.Minutes;
    int secs = diff.Seconds;

    string s = string.Empty;
    if(days >= 1) {
      hours = diff.Hours;
      s += days.ToString() + ":";
    }
    if(hours >= 1) {
      s += hours.ToString() + ":";
    }
    s += mins.ToString() + ":";
    s += secs.ToString();

    var dt = DateTime.Now.AddSeconds(secondsUntilNotif);
    s += "     " + dt.ToShortDateString() + " " + dt.ToShortTimeString();

    return s;
  }

  /// <summary>
  /// All scheduling goes through here. Test mode swaps in a short delay, the first name is added,
  /// and when throwAwayIfNight is set a night-time target is dropped.
  /// </summary>
  private void ScheduleLocalNotification(string msg, int secondsUntilNotif, string extraData = null, bool throwAwayIfNight = false) {
    if(_testNotifs)
      secondsUntilNotif = UnityEngine.Random.Range(15, 60);

    ZENLANIX.Debug.LogFormat("ScheduleLocalNotification: secs({0}): {1}", secondsUntilNotif, msg);

    msg = AddFirstNameToMsg(msg);

    if(IsDaytimeHours(secondsUntilNotif) == false) {
      if(throwAwayIfNight) {
        return;
      }
    }

    DeviceNotifs.ScheduleLocalNotification(msg, secondsUntilNotif);
  }

  /// <summary>
  /// Call this once loading is done. It starts the one-frame delay that enables pause handling and
  /// registers for tuning data, which builds the notification bags and schedules notifications.
  /// </summary>
  internal void AfterLoaded() {
    StartCoroutine(DelayedStart());
   
    TuningDataManager.instance.AddOnGotTuningDataCallback(GotTuningData);
  }

  private void GotTuningData(TuningData tuningData) {
    // Only downloaded tuning data builds the bags. Without it the chest bag stays null, and
    // CreateLocalNotifications stops after the tournament notice.
    if(TuningDataManager.instance._tuningDataDownloaded) {
      CreateNotifShuffleBags(tuningData);
      CreateLocalNotifications();
    }
  }
}
