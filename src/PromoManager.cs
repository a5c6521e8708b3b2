/*
 * Picks, downloads and shows promotional offers in the lobby, and records when each one was seen.
 * GotNewPromos waits for save data, tuning, loading and billing, then stores the server list. On
 * the first call it runs the lobby pop-up chain; on later calls it runs CheckForActivePromos,
 * which rebuilds the per-segment and per-trigger lists, chooses what to display and starts
 * downloads. OnPromoDownloaded turns finished downloads into sorted Promo components. Triggered
 * promos go through TriggerPromoType and ShowAfterDownload instead, and LoadPromoBundle shows a
 * single promo from its asset bundle. Times in seenPromoLog drive cooldowns, retriggers and the
 * cleanup of old folders.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.MiniJSON;
using System.IO;
using UnityEngine.UI;
using Debug = ZENLANIX.Debug;

/// <summary>
/// Static callers reach the component through instance, which Awake sets, so ResetPromos,
/// RefreshPromos and similar static entry points expect the component to exist already.
/// </summary>
public class PromoManager : MonoBehaviour
{
	/// <summary>
	/// Seconds, so 900 is 15 minutes; OnSaveSuccess and GotNewPromos add it to Time.time to set
	/// _nextCheckTime.
	/// </summary>
	public const float PromoCheckInterval = 900f;
	/// <summary>
	/// Raised with null when there is nothing to show or a download fails, so listeners waiting on
	/// a promo can carry on.
	/// </summary>
	public event Action<Promo> _onPromoWindowClosed;
	/// <summary>
	/// Last array passed to GotNewPromos, or an empty array after ResetPromos. ResetSkippedPromos
	/// reads its Length directly, so one of those must have run first.
	/// </summary>
	private PromoInfo[] _fullPromoList;
	/// <summary>
	/// Turns true once GotNewPromos passes its loading waits, or when OnNoPromosRecieved runs;
	/// until then OnCheckedForActivePromos and CheckForNoPromos do nothing.
	/// </summary>
	public bool _checkedPromos;
	/// <summary>
	/// Measured in Time.time seconds; ResetCheckTime sets it to 0, which makes ShouldRefreshPromos
	/// true straight away whenever PromosOn holds.
	/// </summary>
	public float _nextCheckTime;
	public static bool _testMode;
	public static bool _cancelShowingCoinStore;
	public static bool _triedShowingPromoBeforeIapScreen;
	public static bool _seenPromo;
	/// <summary>
	/// Set in TryShowingLobbyPopUpsRecurring: true only when _promos had entries and none of them
	/// opened a window; false when the list was empty or a promo was shown.
	/// </summary>
	private bool _allPromosOnCooldown;

	public static bool PromosOn {
		get { return GameLoadingManager.instance != null; }
	}
	
	public bool _allPromosDownloaded {
		get { return DownloadManager.instance.SourceIsReady(DownloadRequestSource.PromoDownload); }
	}

	/// <summary>
	/// False for an empty _promos; otherwise true as soon as one promo reports ReadyToShow.
	/// </summary>
	public bool PromosAvailableToShow {
		get { 
			foreach (Promo promo in _promos) {
				if (promo.ReadyToShow) {
					return true;
				}
			}
			return false;
		}
	}
	
	/// <summary>
	/// Manual mode: while this list has entries, GenerateListOfPromosToDisplay uses it as-is
	/// instead of the per-segment selection.
	/// </summary>
	private List<PromoInfo> _forcePromoList = new List<PromoInfo>();
	/// <summary>
	/// Maps each segment name to its currently valid Auto promos, kept in the order the insertion
	/// rules in GenerateSegmentedPromoList produce.
	/// </summary>
	private Dictionary<string, List<PromoInfo>> _segmentedPromoList = new Dictionary<string, List<PromoInfo>>();
	private List<PromoInfo> _promosToDisplay = new List<PromoInfo>();

	/// <summary>
	/// Promo components for downloaded promos, kept in priority order because AddPromo re-sorts
	/// after every insert.
	/// </summary>
	public List<Promo> _promos = new List<Promo>();
	/// <summary>
	/// Non-Auto promos grouped by trigger type. It is rebuilt at the start of
	/// GenerateSegmentedPromoList, even when the full list is empty.
	/// </summary>
	public Dictionary<PromoInfo.TriggerType, List<PromoInfo>> _triggerPromoInfos = new Dictionary<PromoInfo.TriggerType, List<PromoInfo>>();
	/// <summary>
	/// Promos that unlock a theme or have TryEnterMachine actions; IsThemeUnlocked searches only
	/// this list.
	/// </summary>
	List<Promo> _machineUnlockPromos = new List<Promo>();

	public static PromoManager instance;

	void Awake() {
		instance = this;
		StartCoroutine(CheckForOldPromos());
	}

	/// <summary>
	/// Deletes cached folders of promos last seen more than 14 days ago. It first waits for
	/// loading, then another 120 seconds, and then handles one key every 30 seconds. Example: a
	/// promo seen 20 days ago is older than the cutoff, so its key is collected.
	/// </summary>
	private IEnumerator CheckForOldPromos() {
		while (!Brain.FullyLoaded || DownloadManager.instance == null) {
			yield return 1;
		}

		yield return new WaitForSeconds(120);

		DateTime oldTime = DateTime.UtcNow.AddDays(-14);

		PersistedDataLog log = DataPersister.instance._log;
		// Keys are gathered first and removed in a second pass, because removing entries from a
		// Dictionary while enumerating it throws.
		List<string> oldKeys = new List<string>();

		foreach (var promoTimePair in log.seenPromoLog) {
			if (promoTimePair.Value < oldTime) {
				oldKeys.Add(promoTimePair.Key);
			}
		}

		foreach (string key in oldKeys) {
			// The loop runs once with i = 1, so the path is promos-2/1/<key>; N0 formats 1 as "1".
			for (int i = 1; i <= 1; i++) {
				string path = string.Format("{0}/{1:N0}/{2}", "promos-2", i, key);
				string fullPath = FCDiskUtility.instanceCache.GetFullPath(path);
				if (Directory.Exists(fullPath)) {
					Debug.Log("PromoManager: Deleting Old Promo - " + key);
					Directory.Delete(fullPath, true);

					// The log entry is removed only when a folder was found and deleted; a key
					// with no folder stays in the log.
					if (log.seenPromoLog.ContainsKey(key)) {
						log.seenPromoLog.Remove(key);
					}
				}
			}

			yield return new WaitForSeconds(30);
		}
	}

	/// <summary>
	/// Builds a bare GameObject that carries a Promo filled from info. Its callers destroy it:
	/// ClearAllPromos, ProcessDeletedPromo and ShowAfterDownload.
	/// </summary>
	public Promo CreatePromo(PromoInfo info) {
		GameObject fakePromo = new GameObject("fake promo " + info._id);
		Promo promo = fakePromo.AddComponent<Promo>();
		promo.SetDataFromInfo(info);
		return promo;
	}
	
	/// <summary>
	/// Replaces any entry with the same id and segment, or appends one, then re-sorts by priority
	/// and then list index.
	/// </summary>
	public void AddPromo(Promo promo) {
		AddPromo(_promos, promo);

		_promos.Sort(SortPromos);
	}

	public void ClearAllPromos() {
		for (int i = 0, iEnd = _promos.Count; i < iEnd; ++i) {
			Destroy(_promos[i].gameObject);
		}
		
		_promos.Clear();
		_machineUnlockPromos.Clear();
	}

	/// <summary>
	/// force skips both the timer and the PromosOn check.
	/// </summary>
	public bool ShouldRefreshPromos(bool force = false) {
		if ((Time.time >= _nextCheckTime && PromosOn) || force) {
			return true;
		}
		return false;
	}

	public void OnSaveSuccess() {
		_nextCheckTime = Time.time + PromoCheckInterval;
	}

	/// <summary>
	/// Sorts _fullPromoList into the trigger and segment maps. Entries that fail InitAndValidate
	/// are dropped. Non-Auto promos go to _triggerPromoInfos. Auto promos get _priority2 set to
	/// their index in the full list, which both sort methods use as a tie-breaker, and only
	/// currently valid ones are placed in their segment's list.
	/// </summary>
	private void GenerateSegmentedPromoList() {
		_triggerPromoInfos = new Dictionary<PromoInfo.TriggerType, List<PromoInfo>>();

		PersistedDataLog log = PersistedDataLog.GetLog();

		if (_fullPromoList != null &&  _fullPromoList.Length > 0) {
			_segmentedPromoList = new Dictionary<string, List<PromoInfo>>();

			for (int a = _fullPromoList.Length, i = 0; i < a; i++) {
				PromoInfo promoInfo = _fullPromoList[i];

				// set up promo and all it's triggers, validate for missing fields
				if (!promoInfo.InitAndValidate()) {
					continue;
				}

				PromoInfo.TriggerType trigger = promoInfo._triggerType;
				if (trigger != PromoInfo.TriggerType.Auto) {
					if (!_triggerPromoInfos.ContainsKey(trigger)) {
						_triggerPromoInfos.Add(trigger, new List<PromoInfo>());
					}
					_triggerPromoInfos[trigger].Add(promoInfo);
				}
				else {
					// declare the client's version of the priority here
					promoInfo._priority2 = i;

					// only care about active or passive promos
					if (promoInfo.IsCurrentlyValidPromo()) {
						string segmentName = _fullPromoList[i]._segmentName;

						// The new promo goes before the first entry with a higher _priority. On a
						// tie it goes before that entry if its own trigger window is still
						// running, or if it was seen earlier than that entry and that entry's
						// window has ended. Example: priorities [1,3] plus a new 2: at j=0 there
						// is no match and no end, and at j=1, 2<3, so it is inserted to give
						// [1,2,3].
						if (_segmentedPromoList.ContainsKey(segmentName)) {
							List<PromoInfo> segmentList = _segmentedPromoList[segmentName];

							for (int j = 0; j < segmentList.Count; j++) {
								if (promoInfo._priority < segmentList[j]._priority) {
									segmentList.Insert(j, promoInfo);
									break;
								}
								else if (promoInfo._priority == segmentList[j]._priority) {
									// TryGetValue writes default(DateTime), which is MinValue,
									// when the id is missing, so an unseen promo is treated as
									// seen at MinValue.
									DateTime promoViewTime1 = DateTime.MinValue, promoViewTime2 = DateTime.MinValue;
									log.seenPromoLog.TryGetValue(promoInfo._id, out promoViewTime1);

									if (promoInfo.GetPromoInstanceTriggerEndTime(promoViewTime1) > DateTime.UtcNow) {
										segmentList.Insert(j, promoInfo);
										break;
									}

									if (log.seenPromoLog.TryGetValue(segmentList[j]._id, out promoViewTime2)) {
										if (promoViewTime1 < promoViewTime2 && segmentList[j].GetPromoInstanceTriggerEndTime(promoViewTime2) < DateTime.UtcNow) {
											segmentList.Insert(j, promoInfo);
											break;
										}
									}
								}

								// The last entry was reached without inserting, so the promo is
								// appended.
								if (j + 1 == segmentList.Count) {
									segmentList.Insert(j + 1, promoInfo);
									break;
								}
							}
						}
						else {
							_segmentedPromoList.Add(segmentName, new List<PromoInfo>());
							_segmentedPromoList[segmentName].Add(promoInfo);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Records a view: first sighting, or a reset when TimeForRetrigger says the cooldown has
	/// passed. The segment block is handed to this promo, ending at its trigger end time, when the
	/// block names another promo or has expired. Returns the display end worked out from the stored
	/// view time, which can be older than now. Null info logs and returns MinValue.
	/// </summary>
	public DateTime GetAndSetEndTimeForPromoId(PromoInfo info) {
		DateTime curTime = DateTime.UtcNow;
		string id = info != null ? info._id : null;

		if (info != null) {
			PersistedDataLog log = PersistedDataLog.GetLog();
			
			if (log.seenPromoLog.ContainsKey(id)) {
				if (info.TimeForRetrigger(log.seenPromoLog[id])) {
					Debug.Log("PromoWindow.GetAndSetEndTimeForPromoId: TIME TO RESET VIEW TIME: " + id);
					log.seenPromoLog[id] = curTime;
				}
			}
			else {
				Debug.Log("PromoWindow.GetAndSetEndTimeForPromoId: FIRST TIME SEEING PROMO: " + id);
				log.seenPromoLog.Add(id, curTime);
			}

			if (!log.promoSegmentBlocks.ContainsKey(info._segmentName)) {
				log.promoSegmentBlocks.Add(info._segmentName, new PersistedDataLog.SegmentBlock());
			}
			
			PersistedDataLog.SegmentBlock segmentBlock = log.promoSegmentBlocks[info._segmentName];

			if (segmentBlock.id != id || segmentBlock.dt < curTime) {
				DateTime endTime = info.GetPromoInstanceTriggerEndTime(curTime);

				segmentBlock.id = id;
				segmentBlock.dt = endTime;
			}
			
			return info.GetPromoInstanceDisplayEndTime(log.seenPromoLog[id]);
		}
		else {
			Debug.LogError("PromoWindow.GetAndSetEndTimeForPromoId: Error! couldn't find this promo id in our list: " + id);
			return DateTime.MinValue;
		}
	}

	/// <summary>
	/// Matches on both id and segment name, so the same id forced for another segment does not
	/// count.
	/// </summary>
	public bool IsForcedPromo(PromoInfo promoToCheck) {
		if (_forcePromoList != null && _forcePromoList.Count > 0) {
			if (promoToCheck != null) {
				for (int i = 0; i < _forcePromoList.Count; i++) {
					if (_forcePromoList[i]._id == promoToCheck._id && _forcePromoList[i]._segmentName == promoToCheck._segmentName) {
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Clears every _forceSkip flag, destroys the promos on display and runs the whole selection
	/// again.
	/// </summary>
	public void ResetSkippedPromos() {
		Debug.Log("PromoManager: ResetSkippedPromos");

		for (int i = 0, iEnd = _fullPromoList.Length; i < iEnd; i++) {
			_fullPromoList[i]._forceSkip = false;
		}
		// Iterating from the end keeps the remaining indexes valid if DestroyPromo shrinks
		// _promos.
		for (int i = _promos.Count - 1; i >= 0; --i) {
			_promos[i].DestroyPromo();
		}
		
		CheckForActivePromos();
	}

	/// <summary>
	/// Flags the info of each displayed promo with _forceSkip, which GenerateListOfPromosToDisplay
	/// checks, then destroys them and reselects.
	/// </summary>
	public void SkipCurrentlyDisplaying() {
		Debug.Log("PromoManager: SkipCurrentlyDisplaying");

		for (int i = _promos.Count - 1; i >= 0; --i) {
			_promos[i]._info._forceSkip = true;
			_promos[i].DestroyPromo();
		}
		
		CheckForActivePromos();
	}

	/// <summary>
	/// Takes at most one promo per segment. Walking the segment in order, an unseen, unskipped
	/// promo is added and ends the walk. A seen promo whose trigger window is still running, or
	/// that is currently active, also ends the walk, but is added only when active. Example: [A
	/// seen, window over, inactive; B unseen] skips A and adds B.
	/// </summary>
	void GenerateListOfPromosToDisplay() {
		PersistedDataLog log = PersistedDataLog.GetLog();
		_promosToDisplay = new List<PromoInfo>();

		// Special Case: this means we are in manual mode
		if (_forcePromoList != null && _forcePromoList.Count > 0) {
			// The forced list is assigned by reference and is not sorted.
			_promosToDisplay = _forcePromoList;
		}
		// Regular promo display
		else {
			foreach(var entry in _segmentedPromoList) {
				List<PromoInfo> list = entry.Value;

				for (int i = list.Count, j = 0; j < i; j++) {
					PromoInfo promoInfo = list[j];
					if (promoInfo._forceSkip) {
						continue;
					}

					// we have seen this promo before, let's see how long we should skip over it (if at all)
					if (log.seenPromoLog.ContainsKey(promoInfo._id)) {
						DateTime promoSeenTime = log.seenPromoLog[promoInfo._id];

						bool deprecated = promoSeenTime < DateTime.UtcNow && promoInfo.GetPromoInstanceTriggerEndTime(promoSeenTime) > DateTime.UtcNow;
						bool stacking = promoInfo.IsCurrentlyActivePromo();

						if (deprecated || stacking) {
							// for now stacking only works if there are multiple active premos at once right outside of the lobby
							if (stacking) {
								_promosToDisplay.Add(promoInfo);
							}
							break;
						}
					}
					else {
						// we haven't seen this promo before

						_promosToDisplay.Add(promoInfo);
						break;
					}
				}
			}

			// sort the final promosToDisplay by priority
			_promosToDisplay.Sort(SortPromoInfos);
		}
	}
	
	/// <summary>
	/// Sorts by _priority ascending, then by _priority2 (the index in the full list). Example: two
	/// priority-2 promos at indexes 5 and 3 sort with index 3 first.
	/// </summary>
	private static int SortPromoInfos(PromoInfo a, PromoInfo b) {
		int comp = a._priority.CompareTo(b._priority);
		
		if (comp == 0) {
			comp = a._priority2.CompareTo(b._priority2);
		}
		
		return comp;
	}

	private static int SortPromos(Promo a, Promo b) {
		int comp = a._info._priority.CompareTo(b._info._priority);

		if (comp == 0) {
			comp = a._info._priority2.CompareTo(b._info._priority2);
		}

		return comp;
	}

	/// <summary>
	/// Finds the first promo with promoId; an empty segmentId accepts any segment. Displayed promos
	/// are destroyed, except those already in the force list when clearAllOldForcedPromos is false.
	/// The forced promo's seen entry is then erased so it counts as a first view, the promo is
	/// added to the force list and selection runs again.
	/// </summary>
	public void ForcePromo(string promoId, bool clearAllOldForcedPromos, string segmentId) {
		Debug.Log(string.Format("PromoManager: ForcePromo: {0}, {1}", promoId, segmentId));

		PromoInfo promoToForce = null;

		if (_fullPromoList == null || _fullPromoList.Length <= 0) {
			Debug.LogError("NO PROMOS LOADED IN CLIENT!");
			return;
		}

		for(int i = 0; i < _fullPromoList.Length; i++) {
			if (_fullPromoList[i]._id == promoId) {
				if (string.IsNullOrEmpty(segmentId) || _fullPromoList[i]._segmentName == segmentId) {
					promoToForce = _fullPromoList[i];
					Debug.Log("Found promo with id " + promoId + " on the client"); 
					break;
				}
			}
		}

		if (promoToForce == null) {
			Debug.LogError("Could not find promo on the client! ID: " + promoId);
			return;
		}

		// fist clean up the current promos forced on the client
		if (_promos != null) {
			// make copy of current promo and go through list
			for (int i = _promos.Count - 1; i >= 0; i--) {
				// check to see if they need to be deleted
				bool deletePromo = true;
				if (!clearAllOldForcedPromos) {

					// check to see if the new forced list has the same promo currently forced, 
					// do not reset it or delete it
					for(int j = 0; j < _forcePromoList.Count; j++) {
						// This comparison uses the force list as it was before the new promo is
						// added.
						if (_forcePromoList[j]._id == _promos[i]._id &&
						    _forcePromoList[j]._segmentName == _promos[i]._info._segmentName) {
							deletePromo = false;
							break;
						}
					}
				}

				if (deletePromo) {
					// delete it
					_promos[i].DestroyPromo();
				}
			}
		}
		
		if (clearAllOldForcedPromos) {
			// clear out the currently forced list
			_forcePromoList = new List<PromoInfo>();
		}
		
		// clear the data log of the promo we're forcing to reset its seenPromoLog
		PersistedDataLog log = PersistedDataLog.GetLog();
		if (log.seenPromoLog.ContainsKey(promoId)) {
			log.seenPromoLog.Remove(promoId);
		}
		
		// assign data and play the promo
		if (promoToForce != null) {
			_forcePromoList.Add(promoToForce);
		}
		
		CheckForActivePromos();
	}

	/// <summary>
	/// Order matters: it prunes the displayed promos, rebuilds the segment and trigger maps, picks
	/// the display list, and then downloads. OnCheckedForActivePromos runs even when no promo list
	/// has arrived.
	/// </summary>
	void CheckForActivePromos() {
		if (_fullPromoList != null && _fullPromoList.Length > 0) {
			// kill any promos that are actively being displayed that should be deleted
			if (_promos != null) {
				//iterate backwards because gameObject list shrinks on destroy
				for (int i = _promos.Count - 1; i >= 0; --i) {
					_promos[i].PotentiallyDeletePromo();
				}
			}

			// generate the entire prioritized promo list
			GenerateSegmentedPromoList();

			// generate what's to be displayed for this login
			GenerateListOfPromosToDisplay();

			// download the promos to be displayed
			if (_promosToDisplay != null && _promosToDisplay.Count > 0) {
				// activate game object to initialize _promo properly
				gameObject.SetActive(true);

				// isDownloading stays true, and a download starts, only when no entry in _promos
				// has this id and none has a null _info.
				for (int i = 0, iEnd = _promosToDisplay.Count; i < iEnd; i++) {
					// check to see if we're already downloading this promo

					bool isDownloading = true;

					for (int j = 0; j < _promos.Count; j++) {
						if (_promos[j]._info == null) {
							isDownloading = false;
							break;
						}
						
						// we found the download already
						if (_promos[j]._id == _promosToDisplay[i]._id) {
							isDownloading = false;
							break;
						}
					}

					if (isDownloading) {
						DownloadPromo(_promosToDisplay[i]);
					}
				}
			}
		}
		
		OnCheckedForActivePromos();
	}
	
	/// <summary>
	/// Once the first check has happened, tells listeners the window flow is over when nothing is
	/// queued or every promo declined to show.
	/// </summary>
	private void CheckForNoPromos() {
		// Possible that it isn't empty, just we can't show it yet
		if (_checkedPromos) {
			if (_allPromosOnCooldown || _promosToDisplay == null || _promosToDisplay.Count == 0) {
				OnPromoWindowClosed(null);
			}
		}
	}

	public event Action _onCheckedForActivePromos;

	public void OnCheckedForActivePromos() {
		// don't call this till we actually check for the promos
		if (_checkedPromos && _onCheckedForActivePromos != null) {
			_onCheckedForActivePromos();
		}
	}

	/// <summary>
	/// Setting _nextCheckTime first keeps ShouldRefreshPromos false for the next 900 seconds while
	/// this coroutine waits. It waits for loaded data with a guid, full loading, tuning data, at
	/// least one second of game time, and then billing support or free IAP.
	/// </summary>
	public IEnumerator GotNewPromos(PromoInfo[] promos) {
		// set next check time
		_nextCheckTime = Time.time + PromoCheckInterval;

		while (!DataPersister.instance._loadedData || 
		       string.IsNullOrEmpty(DataPersister.instance._data.guid) ||
			   !Brain._fullyLoaded ||
		       !TuningDataManager.instance._tuningDataDownloaded) {
			
			yield return 1;
		}

		while (Time.time < 1) {
			yield return 1;
		}

		// The earlier value decides the branch below: the first call starts the lobby pop-up
		// chain, and later calls only reselect and download.
		bool checkedPromos = _checkedPromos;
		_checkedPromos = true;

		if (!IAPManager.instance._billingSupported && !IAPManager.IsFreeIap()) {
			Debug.LogWarning("Waiting for the SKUs to download before we process promos!");

			while (!IAPManager.instance._billingSupported && !IAPManager.IsFreeIap()) {
				yield return 1;
			}
		}
		
		_fullPromoList = promos;

		if (!checkedPromos) {
			TryShowingLobbyPopUps();
		}
		else {
			CheckForActivePromos();
		}
	}
	
	public PromoInfo[] GetFullPromoList() {
		return _fullPromoList;
	}

	/// <summary>
	/// Status 1 means downloading. The unique id is passed as user data, which OnPromoDownloaded
	/// and OnPromoDownloadError compare against.
	/// </summary>
	void DownloadPromo(PromoInfo promoToDownload) {
		promoToDownload._downloadStatus = 1;
		var callbackGroup = new DownloadRequestCallbackGroup();
		callbackGroup._successCb = OnPromoDownloaded;
		callbackGroup._errorCb = OnPromoDownloadError;
		DownloadManager.instance.DownloadPromo(promoToDownload._url, DownloadRequestSource.PromoDownload, callbackGroup, 0, promoToDownload.GetUniqueId());
	}

	/// <summary>
	/// These three fields hold the single in-flight LoadPromoBundle request; a non-null
	/// _loadedPromoInfo means a load is already running.
	/// </summary>
	private Action<FullScreenWindow> _loadedPromoOnShow;
	private PromoInfo _loadedPromoInfo;
	private string _loadedPromoRefer = string.Empty;
	
	/// <summary>
	/// Only one load can run at a time; a second call gets onShow(null) at once. The flow goes from
	/// download, to LoadBunldeOnSuccess loading the bundle, to OnPromoBundleLoaded loading the
	/// asset named by the user data (here the promo url), to the window. Every failure path calls
	/// onShow(null) and clears the slot.
	/// </summary>
	public void LoadPromoBundle(PromoInfo promoInfo, string refer, Action<FullScreenWindow> onShow) {
		if (_loadedPromoInfo != null) {
			Debug.Log(string.Format("Tried to load {0} but it looks like {1} is already loading", promoInfo._id, _loadedPromoInfo._id));
			if (onShow != null) {
				onShow(null);
			}
			return;
		}

		_loadedPromoInfo = promoInfo;
		_loadedPromoRefer = refer;
		_loadedPromoOnShow = onShow;

		var callbackGroup = new DownloadRequestCallbackGroup();
		callbackGroup._successCb = LoadBunldeOnSuccess;
		callbackGroup._assetBundleLoadedCb = OnPromoBundleLoaded;
		callbackGroup._errorCb = request => {
			if (_loadedPromoOnShow != null) {
				_loadedPromoOnShow(null);
			}
			ClearLoadedData();
			OnPromoDownloadError(request);
		};
		DownloadManager.instance.DownloadPromo(promoInfo._url, DownloadRequestSource.PromoShow, callbackGroup, 0, promoInfo._url);
	}

	public bool LoadBunldeOnSuccess(DownloadRequest request) {
		Debug.Log(string.Format("DownloadPromo success: promo {0}, path {1}", request, request._path));
		request.LoadAssetBundle(DownloadRequestSource.PromoShow);
		return true;
	}

	public void OnPromoBundleLoaded(DownloadRequest request) {
		StartCoroutine(OnPromoBundleLoadedCor(request));
	}

	/// <summary>
	/// If the asset is missing, it logs, uploads a log dump, reports null to the caller, frees the
	/// slot and deletes the downloaded file.
	/// </summary>
	public IEnumerator OnPromoBundleLoadedCor(DownloadRequest request) {
		AssetBundleRequest load = request._assetBundle.LoadAssetAsync(request._userData);
		yield return load;

		if (load.asset == null) {
			string msg = "could not load promo: " + request._userData + ", " + request._path;
			Debug.LogError(msg);
			RemoteSaves.instance.UploadLogDump(msg, RemoteSaves.LogDumpType.GenericError);

			if (_loadedPromoOnShow != null) {
				_loadedPromoOnShow(null);
			}

			ClearLoadedData();
			DownloadManager.instance.DeleteFile(request._filename);

			yield break;
		}

		// The Promo on the loaded prefab asset is configured and asked to create the full-screen
		// window with the saved refer and callback.
		GameObject prefab = load.asset as GameObject;
		Promo promo = prefab.GetComponent<Promo>();
		promo.SetDataFromInfo(_loadedPromoInfo);
		promo.InitializePromo(false);
		promo._refer = _loadedPromoRefer;
		promo._downloadRequest = request;
		promo.CreateFullScreenPromo(_loadedPromoRefer, _loadedPromoOnShow);

		ClearLoadedData();
	}

	private void ClearLoadedData() {
		_loadedPromoInfo = null;
		_loadedPromoRefer = string.Empty;
		_loadedPromoOnShow = null;
	}

	/// <summary>
	/// Resets matching trigger promos to status 0. That ends ShowAfterDownload's wait, since the
	/// status is no longer 2, and lets a later trigger download again. It then reports a closed
	/// window.
	/// </summary>
	private void OnPromoDownloadError(DownloadRequest downloadRequest) {
		foreach (List<PromoInfo> promoInfos in _triggerPromoInfos.Values) {
			for (int i = 0; i < promoInfos.Count; i++) {
				if (promoInfos[i].GetUniqueId() == downloadRequest._userData) {
					promoInfos[i]._downloadStatus = 0;
				}
			}
		}
		OnPromoWindowClosed(null);
	}

	/// <summary>
	/// Looks in the display list first and marks matches as 2 (downloaded); if several match, the
	/// last one wins. A trigger-list match is only marked and returns true, because
	/// ShowAfterDownload shows it. A display match becomes a Promo in _promos, which the UI checks
	/// after 0.3 seconds.
	/// </summary>
	public bool OnPromoDownloaded(DownloadRequest request) {
		Debug.Log(string.Format("OnPromoDownloaded: Success! promo {0}, path {1}", request, request._path));
		
		PromoInfo downloadedPromoInfo = null;

		for (int i = 0; i < _promosToDisplay.Count; i++) {
			if (_promosToDisplay[i].GetUniqueId() == request._userData) {
				downloadedPromoInfo = _promosToDisplay[i];
				downloadedPromoInfo._downloadStatus = 2;
			}
		}

		if (downloadedPromoInfo == null) {
			foreach (KeyValuePair<PromoInfo.TriggerType, List<PromoInfo>> entry in _triggerPromoInfos) {
				List<PromoInfo> promoInfos = entry.Value;

				for (int i = 0; i < promoInfos.Count; i++) {
					PromoInfo promoInfo = promoInfos[i];
					if (promoInfo.GetUniqueId() == request._userData) {
						promoInfo._downloadStatus = 2;
						return true;
					}
				}
			}
		}
		
		if (downloadedPromoInfo == null) {
			Debug.LogError("Error! Couldn't find promo info for downloaded promo! " + request._filename);
			return false;
		}

		Promo promo = CreatePromo(downloadedPromoInfo);
		AddPromo(promo);

		StartCoroutine(UiManager.instance.CheckAndShowPromoAfterDelay(0.3f));

		return true;
	}

	/// <summary>
	/// A theme-unlock promo whose theme is not valid gets its seen time pushed forward by five
	/// retrigger periods, is destroyed, and selection runs again. Example: _retriggerTime 60 adds
	/// 300 minutes; an unseen promo is logged at now plus 300 minutes.
	/// </summary>
	public bool CheckValidTheme(Promo promo) {
		if (promo != null) {
			if (promo.IsThemeUnlockPromo()) {
				if (!UiManager.instance.IsThemeValidForGame(promo._validTheme)) {
					PersistedDataLog log = PersistedDataLog.GetLog();

					double extraTime = promo._info._retriggerTime * 5;

					if (log.seenPromoLog.ContainsKey(promo._id)) {
						log.seenPromoLog[promo._id] = log.seenPromoLog[promo._id].AddMinutes(extraTime);
					}
					else {
						log.seenPromoLog.Add(promo._id, DateTime.UtcNow.AddMinutes(extraTime));
					}

					promo.DestroyPromo();

					CheckForActivePromos();

					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Added to the unlock list when its first ThemeUnlock action names a theme that is still
	/// locked, or when its info has any TryEnterMachine actions.
	/// </summary>
	public void ProcessNewPromo(Promo promo) {
		bool shouldAdd = false;

		if (promo._promoActions != null) {
			for (int i = 0; i < promo._promoActions.Length; i++) {
				if (promo._promoActions[i] == PromoActionType.ThemeUnlock) {
					if (DataPersister.instance._data.IsMachineUnlocked(promo._validTheme)) {
						break;
					}
					else {
						shouldAdd = true;
						break;
					}
				}
			}	
		}
		
		if (!shouldAdd) {
			PromoAction[] actions = promo._info.GetActionsOfType(PromoAction.ActionType.TryEnterMachine);
			
			if (actions.Length > 0) {
				shouldAdd = true;
			}
		}

		if (shouldAdd) {
			AddPromo(_machineUnlockPromos, promo);

			if (UILobby.instance != null) {
				UILobby.instance.SetThemeUnlockPromo();
			}
		}
	}

	/// <summary>
	/// Each ThemeUnlock action removes the promo from the unlock list and refreshes the lobby. The
	/// promo's object is destroyed and the promo is removed from _promos if it is there.
	/// </summary>
	public void ProcessDeletedPromo(Promo promo) {
		if (promo._promoActions != null) {
			for (int i = 0; i < promo._promoActions.Length; i++) {
				PromoActionType type = promo._promoActions[i];
				Debug.Log(string.Format("PromoManager: ProcessDeletedPromo 1a {0}, {1}", i, promo._promoActions[i]));

				if (type == PromoActionType.ThemeUnlock) {
					_machineUnlockPromos.Remove(promo);
					
					if (UILobby.instance != null) {
						UILobby.instance.SetThemeUnlockPromo();
					}
				}
			}
		}

		if (_promos != null && _promos.Contains(promo)) {
			if (promo.gameObject != null) {
				Destroy(promo.gameObject);
			}

			_promos.Remove(promo);
		}
	}

	/// <summary>
	/// Wipes every seen time, the displayed promos, the stored list and the promo download folder;
	/// instance must be set.
	/// </summary>
	public static void ResetPromos() {
		Debug.Log("Removing all active and inactive promos");

		PersistedDataLog.GetLog().seenPromoLog.Clear();

		instance.ClearAllPromos();
		instance._fullPromoList = new PromoInfo[0];

		DownloadManager.instance.DeletePromoFolder();
	}

	/// <summary>
	/// Zeroing _nextCheckTime makes ShouldRefreshPromos pass, then a save is requested from
	/// DataPersister.
	/// </summary>
	public static void RefreshPromos() {
		Debug.Log("Grabbing new promos from the server with our current promo save");
		ResetCheckTime();

		DataPersister.instance.SaveData(true, false);
	}

	/// <summary>
	/// Identity is id plus segment name; a replacement keeps the old entry's position.
	/// </summary>
	private void AddPromo(List<Promo> promoList, Promo promo) {
		for (int i = 0; i < promoList.Count; i++) {
			if (promoList[i]._info._id == promo._info._id && promoList[i]._info._segmentName == promo._info._segmentName) {
				promoList[i] = promo;

				return;
			}
		}
		
		promoList.Add(promo);
	}

	public static void ResetCheckTime() {
		if (instance != null) {
			instance._nextCheckTime = 0f;
		}
	}

	/// <summary>
	/// Returns the first active sale promo, which is the highest priority one because _promos is
	/// kept sorted.
	/// </summary>
	public Promo GetSalePromo() {
		if (_promos != null && _promos.Count > 0) {
			for (int i = 0; i < _promos.Count; i++) {
				if (_promos[i]._info.IsSalePromo() && _promos[i]._info.IsCurrentlyActivePromo()) {
					return _promos[i];
				}
			}
		}
		
		return null;
	}

	public Promo GetCoinStorePromo() {
		if (_promos != null && _promos.Count > 0) {
			for (int i = 0; i < _promos.Count; i++) {
				if (_promos[i]._info.IsCoinStorePromo() && _promos[i]._info.IsCurrentlyActivePromo()) {
					return _promos[i];
				}
			}
		}
		
		return null;
	}

	/// <summary>
	/// Only the first promo matching the theme, by _validTheme or by a TryEnterMachine action, is
	/// checked. Example: if that first match is inactive and a later match is active, the result is
	/// false.
	/// </summary>
	public bool ContainsValidPromoWithTheme(List<Promo> list, string themeId) {
		if (list == null || list.Count == 0) {
			return false;
		}
		
		for (int i = 0; i < list.Count; i++) {
			if (list[i]._validTheme == themeId || list[i]._info.GetActionsOfType(PromoAction.ActionType.TryEnterMachine).Any(pa => pa.ContainsTheme(themeId))) {
				return list[i]._info.IsCurrentlyActivePromo();
			}
		}

		return false;
	}

	public bool IsThemeUnlocked(string themeId) {
		return ContainsValidPromoWithTheme(_machineUnlockPromos, themeId);
	}

	public bool PromoTileClicked(Transform tile) {
		for (int i = 0; i < _promos.Count; i++) {
			if (_promos[i]._info.IsSalePromo() ||_promos[i]._info.IsCoinStorePromo()) {
				if (_promos[i]._info.IsCurrentlyActivePromo()) {
					return UiManager.instance.ShowPromoPopup(_promos[i], null, "lobby_tile", tile);
				}
			}
		}
		
		return false;
	}

	/// <summary>
	/// The coin store promo is tried only when there is no valid sale promo; a valid sale promo
	/// whose popup fails returns false without falling back.
	/// </summary>
	public bool ShowPromoBeforeCoinStore(Action noPurchaseCloseCb = null, string refer = "auto") {
		// check sale promo
		Promo salePromo = GetSalePromo();

		if (salePromo != null && salePromo._info.IsCurrentlyValidPromo()) {
			if (UiManager.instance.ShowPromoPopup(salePromo, noPurchaseCloseCb, refer)) {
				return true;
			}
		}
		else {
			Promo coinStorePromo = GetCoinStorePromo();
			
			if (coinStorePromo != null && coinStorePromo._info.IsCurrentlyValidPromo()) {
				if (UiManager.instance.ShowPromoPopup(coinStorePromo, noPurchaseCloseCb, refer)) {
					return true;
				}
			}
		}
		
		return false;
	}

	public bool ShowCoinStorePromo() {
		Promo coinStorePromo = GetCoinStorePromo();

		if (coinStorePromo != null) {
			if (UiManager.instance.ShowPromoPopup(coinStorePromo)) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// When a step opens a window, this waits for it to become the current full-screen window and
	/// reruns 0.3 seconds after it closes, so pop-ups appear one at a time.
	/// </summary>
	public void TryShowingLobbyPopUps() {
		if (TryShowingLobbyPopUpsRecurring()) {
			StartCoroutine(CheckForCurrentFullScreenWindowCor());
		}
	}
	
	private IEnumerator CheckForCurrentFullScreenWindowCor() {
		while (UiManager.instance._currentFullScreenWindow == null) {
			yield return 1;
		}

		UiManager.instance._currentFullScreenWindow.AddOnCloseCallback(() => {
			HelperMethods.CallAfterDelay(TryShowingLobbyPopUps, 0.3f); // delay to avoid clobbering
			return;
		}); // try again once this window has closed
	}

	/// <summary>
	/// Gates first: loading, save refresh, lobby, tuning and entry animations. Then it tries, in
	/// order: incentivized push, the welcome trigger on the first session (which does not return),
	/// a daily streak, tournament results, winner bonus, daily gift, gift boxes, promos and VIP
	/// sync. It returns true only when something opened.
	/// </summary>
	private bool TryShowingLobbyPopUpsRecurring() {
		// wait for brain to be fully loaded before showing promos
		if (!Brain.FullyLoaded) {
			return false;
		}

		if (UiManager.instance._getNewestSave) {
			return false;
		}

		if (!UiManager.IsInLobby()) {
			return false;
		}

		if (!TuningDataManager.instance._tuningDataDownloaded) {
			return false;
		}

		if (UiManager.instance._enteringLobbyAnimationsPlaying) {
			return false;
		}

		// Show incentivized push popup after a login gift is closed
		if (IncentivizedPush.TryShow(false, true)) {
			return true;
		}

		// before showing promo popups being checking if we can show the login promo
		if (DataPersister.instance._data.numSessions <= 1) {
			TriggerPromoType(PromoInfo.TriggerType.Welcome);
		}
		
		ConsecPromoInfo[] info = DataPersister.instance._data.consecPromoInfo;
		if (info != null && info.Length > 0) {
			// Finished streaks are set to null and the array is compacted; the compaction also
			// runs before returning on a streak that shows. Example: [over, index 2] nulls the
			// first, shows the second and saves [second].
			bool needToRemove = false;
			for (int i = 0; i < info.Length; i++) {
				ConsecPromoInfo consecData = info[i];
				int index = consecData.GetDailyPrizeIndex();

				if (index > 0) {
					// this means there is an index to show! go green and show the window
					if (needToRemove) {
						DataPersister.instance._data.consecPromoInfo = info.Where(info1 => info1 != null).ToArray();
					}
					UiManager.instance.ShowDailyStreakReward(consecData);
					return true;
				}
				else if (consecData.IsOver()) {
					// clear it!
					info[i] = null;
					needToRemove = true;
				}
			}

			if (needToRemove) {
				DataPersister.instance._data.consecPromoInfo = info.Where(info1 => info1 != null).ToArray();
			}
		}
		
		if (TournamentDataManager.instance.TryShowTournamentResults()) {
			return true;
		}
		
		VipManagerModel vipManagerModel = Brain.instance._vipManagerModel;

		if (WinnerBonusModel.PotentiallyShowRewardScreen()) {
			return true;
		}

		// Gift window pops up automatically, don't comment out
		if (DailyGiftController.instance._IsGiftReady) {
			UiManager.instance.ShowDailyBonusWindow();
			return true;
		}
		
		// check for gift boxes
		if (FreeGiftManager.instance._freeGifts.Any<KeyValuePair<string, FreeGifts>>(gift => !gift.Value.claimed)) {
			UiManager.instance.ShowGiftBoxWindow();
			return true;
		}

		if (ShouldShowPromo()) {
			CheckForActivePromos();

			bool noPromoShown = false;
			foreach (Promo promo in _promos) {
				noPromoShown = true;

				if (promo.TryShowFullScreenWindow()) {
					_seenPromo = true;
					noPromoShown = false;
					_allPromosOnCooldown = noPromoShown;
					return true;
				}
			}

			_allPromosOnCooldown = noPromoShown;
		}

		// flush the vipstatus endpoint by showing VIP popup that doesn't show
		if (vipManagerModel.ConditionallyShowVipSyncPopUp()) {
			return true;
		}
		
		// Wrapping it this way to guarantee it gets checked occasionally, even when otherwise gated
		CheckForNoPromos();
		return false; // Promo will tell the lobby when finished
	}

	/// <summary>
	/// Requires the daily bonus check to have run, and either more than one session or a slot theme
	/// id being set.
	/// </summary>
	public static bool ShouldShowPromo() {
		if (DailyGiftController.instance._checkedDailyBonus &&
		    (DataPersister.instance._data.numSessions > 1 || 
		 	!string.IsNullOrEmpty(SlotMachine.instance._themeId))) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only one triggered promo can be pending at a time. The first active, segment-unblocked promo
	/// for the trigger is used; a download starts only if its status is 0, otherwise the coroutine
	/// waits on the one in progress or shows the finished one.
	/// </summary>
	public void TriggerPromoType(PromoInfo.TriggerType trigger) {
		if (_showAfterDownloadCor != null) {
			Debug.Log("PromoManager: Not triggering " + trigger + ". Already waiting on a promo to download");
			return;
		}

		if (_triggerPromoInfos.ContainsKey(trigger)) {
			List<PromoInfo> list = _triggerPromoInfos[trigger];
			for (int i = 0; i < list.Count; i++) {
				PromoInfo promoInfo = list[i];

				// Check cooldown and see if this is a prosposed sale
				if (!promoInfo.IsCurrentlyActivePromo() || promoInfo.IsBlockedBySegment()) {
					continue;
				}

				// trigger download
				if (promoInfo._downloadStatus == 0) {
					DownloadPromo(promoInfo);
				}

				Debug.Log("PromoManager: Found promo " + promoInfo._id + " for trigger " + trigger);
				_showAfterDownloadCor = StartCoroutine(ShowAfterDownload(promoInfo));
				return;
			}
		}
		else {
			Debug.Log("PromoManager: No promo for trigger " + trigger);
			return;
		}

		Debug.Log("PromoManager: All Promos for trigger " + trigger + " are on cooldown/invalid");
	}

	/// <summary>
	/// Non-null while a triggered promo is waiting or showing; TriggerPromoType refuses new
	/// triggers until it is cleared.
	/// </summary>
	private Coroutine _showAfterDownloadCor;
	private bool _blockTriggers;

	/// <summary>
	/// Waits while status is 1 and gives up on any status other than 2. Otherwise it shows a
	/// temporary Promo and waits until the window's callback clears _blockTriggers before
	/// destroying the promo and freeing the slot.
	/// </summary>
	private IEnumerator ShowAfterDownload(PromoInfo info) {
		while (info._downloadStatus == 1) {
			yield return 1;
		}

		if (info._downloadStatus != 2) {
			_showAfterDownloadCor = null;
			yield break;
		}

		_blockTriggers = true;

		Promo promo = CreatePromo(info);
		promo.TryShowFullScreenWindow(() => {
			_blockTriggers = false;
		});

		while (_blockTriggers) {
			yield return 1;
		}

		Destroy(promo.gameObject);
		_showAfterDownloadCor = null;
	}

	public void OnPromoWindowClosed(Promo promo) {
		if (_onPromoWindowClosed != null) {
			_onPromoWindowClosed(promo);
		}
	}

	/// <summary>
	/// OnCheckedForActivePromos runs before _checkedPromos is set here, so its listeners fire only
	/// if the flag was already true.
	/// </summary>
	public static void OnNoPromosRecieved() {
		if (instance != null) {
			ResetCheckTime();
			instance.OnCheckedForActivePromos();

			instance._checkedPromos = true;
			instance.TryShowingLobbyPopUps();
		}
	}

	/// <summary>
	/// Searches combo SKUs of active sale promos and package SKUs of active coin store promos.
	/// </summary>
	public bool IsPromoSku(string sku) {
		if (_promos != null && _promos.Count > 0) {
			for (int i = 0; i < _promos.Count; i++) {
				if (_promos[i]._info.IsCurrentlyActivePromo()) {
					if (_promos[i]._info.IsSalePromo()) {
						PromoInfo.ComboInfo[] comboInfos = _promos[i]._info._comboInfo;
						
						for (int j = 0; j < comboInfos.Length; j++) {
							if (comboInfos[j]._sku == sku) {
								return true;
							}
						}
					}
					else if (_promos[i]._info.IsCoinStorePromo()) {
						IAPPackageData[] iapPackageData = _promos[i]._info._iapPackageData;

						for (int j = 0; j < iapPackageData.Length; j++) {
							if (iapPackageData[j].sku == sku) {
								return true;
							}
						}
					}
				}
			}
		}
		
		return false;
	}
}
