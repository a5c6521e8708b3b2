/*
 * Batches tracking events and posts them to the tracking server. UploadUserEvent holds events in a
 * list until the game is fully loaded and a player guid exists; otherwise it stamps player and
 * game state on the event and queues it. OnFullyLoaded replays the held list and starts Loop,
 * which sends up to 20 events once the 30-second delay has passed or 20 are waiting. A failed
 * upload reposts the same bytes after a random wait, and no new batch starts in between.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using JsonFx.Json;
using UnityEngine;

public static class TrackingEventManager {
	private const float DELAY_BEFORE_SENDING_EVENT = 30.0f;
	private const int MAX_EVENTS_TO_GROUP = 20;

	private static List<TrackingEvent> _preEvents;

	private static float _nextSendTime = 0f;
	private static bool _isSending = false;

	/// <summary>
	/// Holds the events stamped by UploadUserEvent until Send dequeues them in batches.
	/// </summary>
	private static FCArrayQueue<TrackingEvent> _queue = new FCArrayQueue<TrackingEvent>(500);

	public static void OnFullyLoaded() {
		if (_preEvents != null) {
			for (int i = 0, max = _preEvents.Count; i < max; i++) {
				_preEvents[i].date = ServerTimeManager.instance.GetServerTimeUtcNow(false);
				UploadUserEvent(_preEvents[i]);
			}
			_preEvents = null;
		}

		// The first batch waits 30 seconds after load unless 20 events queue up sooner.
		_nextSendTime = UnityEngine.Time.time + DELAY_BEFORE_SENDING_EVENT;
		Brain.instance.StartCoroutine(Loop());
	}

	/// <summary>
	/// Zeroes the wait so Loop sends on its next check. It also clears _isSending, which allows a
	/// new batch even while an upload is still in flight.
	/// </summary>
	public static void SendNow() {
		_nextSendTime = 0;
		_isSending = false;
	}

	private static IEnumerator Loop() {
		while (true) {
			// Yielding five frames between checks means a send can start at most every fifth
			// frame.
			yield return null;
			yield return null;
			yield return null;
			yield return null;
			yield return null;

			if (_queue.Count > 0 && !_isSending) {
				// Either the delay has run out or a full batch is waiting; for example, 20 queued
				// events are sent at once even before the 30 seconds pass.
				if (UnityEngine.Time.time >= _nextSendTime || _queue.Count >= MAX_EVENTS_TO_GROUP)
					Send();
			}
		}
	}

	private static void Send() {
		_isSending = true;
		int count = _queue.Count;
		// Caps the batch at 20. For example, 45 queued events go out as 20 now, and the rest wait
		// for later loop passes after this upload succeeds.
		if (count > MAX_EVENTS_TO_GROUP)
			count = MAX_EVENTS_TO_GROUP;

		FC.Debug.Log("uEvent batch uploading events: " + count);
		TrackingEvent[] events = new TrackingEvent[count];
		for (int i = 0; i < count; i++) {
			TrackingEvent e = _queue.Dequeue();
			events[i] = e;
		}

		string json = JsonWriter.Serialize(events);
		string hash = HelperMethods.GetValidatingMessageHash(json);
		int jsonByteCount = Encoding.UTF8.GetByteCount(json);

		// reserve 12 bytes for hash at the beginning
		// reserve 1 byte to version number and 1 byte for is admin
		byte[] bytes = new byte[jsonByteCount + 12 + 2];
		// The layout is: byte 0 holds the version number truncated to a byte, byte 1 the admin
		// flag, bytes 2 to 13 the first 12 UTF-8 bytes of the hash, and the JSON starts at byte
		// 14.
		bytes[0] = (byte)AppVersion._VersionNumber;
		bytes[1] = (byte)(DataPersister._isAdmin ? 1 : 0);

		byte[] hashBytes = Encoding.UTF8.GetBytes(hash);
		// Exactly 12 bytes are copied, so the hash must encode to at least 12 UTF-8 bytes or
		// BlockCopy throws.
		Buffer.BlockCopy(hashBytes, 0, bytes, 2, 12);

		byte[] jsonBytes = Encoding.UTF8.GetBytes(json);
		Buffer.BlockCopy(jsonBytes, 0, bytes, 14, jsonBytes.Length);

		Brain.instance.StartCoroutine(Upload(bytes));
	}

	private static IEnumerator Upload(byte[] bytes) {
		WWW post = new WWW(RemoteSaves.USER_TRACKING_DATA_URL + "/event3", bytes);
		yield return post;

		// Success needs no error and a response body of exactly "0"; any other reply counts as a
		// failure.
		if (post.error == null && post.text == "0") {
			FC.Debug.Log("uEvent batch uploaded successfully");
			_isSending = false;
			_nextSendTime = UnityEngine.Time.time + DELAY_BEFORE_SENDING_EVENT;
		} else {
			FC.Debug.Log("uEvent batch upload failed. retrying soon. response = " + (post.error.IsNotEmpty() ? post.error : post.text));
			// Waits a random 30 to 60 seconds before reposting the same bytes. _isSending stays
			// true meanwhile, so Loop starts no other batch.
			yield return new WaitForSeconds(UnityEngine.Random.Range(DELAY_BEFORE_SENDING_EVENT, 60f));
			Brain.instance.StartCoroutine(Upload(bytes));
		}
	}

	public static void UploadUserEvent(TrackingEvent uEvent) {
		// Events that arrive before full load, before DataPersister exists, or while the guid is
		// empty are held unstamped in _preEvents for OnFullyLoaded to replay.
		if (!Brain.FullyLoaded ||
		    DataPersister.instance == null ||
		    DataPersister.instance._data.guid.IsEmpty()) {
			if (_preEvents == null)
				_preEvents = new List<TrackingEvent>();

			_preEvents.Add(uEvent);
			return;
		}

		PersistedData data = DataPersister.instance._data;	

		uEvent.playerGuid = data.guid;
		uEvent.playerFbId = DataPersister.instance._FacebookUserId;
		uEvent.platform = HelperMethods.OperatingSystem;
		uEvent.version_number = AppVersion.buildDateInt;
		uEvent.is_payer = false;

		if (data.numPurchases > 0) {
			uEvent.is_payer = true;
		}

		// These fields record player state at the time the event is queued, not at upload time.
		uEvent.vip_lvl = (ulong)Brain.instance._vipManagerModel.GetCurrentLevel();
		uEvent.bank_balance = (double)data.numCoins;
		uEvent.level = (int)data.xpLevel;
		uEvent.experience = (double)data.xpAmount;
		uEvent.themesUnlocked = data.unlockedMachines.Count;
		// bet
		if (uEvent.bet == 0 && SlotMachine.instance != null && SlotMachine.instance._model != null)
			uEvent.bet = (ulong)(double)SlotMachine.instance._model._lastBetAmount;

		if (TournamentDataManager.instance.CanPlayInTournament(false)) {
			uEvent.tournament_rank = (ulong)TournamentDataManager.instance.GetCurrentPlayerRank();
			uEvent.tournament_score = (ulong)TournamentDataManager.instance.GetTournamentPointsModel();

			Tournament curTournament = TournamentDataManager._data;
			if (curTournament != null) {
				if (uEvent.tournament.IsEmpty())
					uEvent.tournament = curTournament.IsProgressiveTournament() ? "progressive" : "tournament";
				if (uEvent.tournament_length == 0)
					uEvent.tournament_length = (int)curTournament.durationMinutes;
				if (uEvent.tournament_key.IsEmpty())
					uEvent.tournament_key = curTournament.key;
			}
		}

		_queue.Enqueue(uEvent);
	}
}
