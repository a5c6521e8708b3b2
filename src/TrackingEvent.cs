/*
 * Holds the data for one analytics event, which TrackingEventManager serializes to JSON. The
 * constructors fill the game id, current machine name, cached release version, server time and
 * device id; the overloads that take a category or type chain to the parameterless one first.
 * TrackingEventManager.UploadUserEvent later fills the player, platform, balance, level, bet and
 * tournament fields before queueing. Properties marked JsonIgnore are left out of the serialized
 * payload.
 */
using System;
using JsonFx.Json;
using UnityEngine;

public class TrackingEvent
{
	public string gameId {
		get;
		set;
	}

	public TrackingEventCategory cat {
		get;
		set;
	}

	public TrackingEventType evt {
		get;
		set;
	}

	public TrackingEventSub1 sub1 {
		get;
		set;
	}

	public TrackingEventSub2 sub2 {
		get;
		set;
	}

	/// <summary>
	/// CompleteObjectiveFunc puts the current machine name here and the objective's enum name in
	/// sub6.
	/// </summary>
	public string sub3 {
		get;
		set;
	}

	public string sub4 {
		get;
		set;
	}

	public string sub5 {
		get;
		set;
	}

	public string sub6 {
		get;
		set;
	}

	public double val {
		get;
		set;
	}

	public double val2 {
		get;
		set;
	}

	public string txt_val {
		get;
		set;
	}

	public double cnt {
		get;
		set;
	}

	public string playerGuid {
		get;
		set;
	}

	public string deviceId {
		get;
		set;
	}

	public string playerFbId {
		get;
		set;
	}

	public string target_playerGuid {
		get;
		set;
	}

	public string target_fbId {
		get;
		set;
	}

	public string fb_req_id {
		get;
		set;
	}

	/// <summary>
	/// Set to server UTC time at construction; events held before full load get this reset to
	/// server time when they are replayed.
	/// </summary>
	public DateTime date {
		get;
		set;
	}

	/// <summary>
	/// UploadUserEvent sets this from AppVersion.buildDateInt, while release_version comes from the
	/// base version string.
	/// </summary>
	public int version_number {
		get;
		set;
	}

	public int release_version {
		get;
		set;
	}

	public string platform {
		get;
		set;
	}

	/// <summary>
	/// UploadUserEvent sets this to true when the persisted purchase count is above zero and to
	/// false otherwise.
	/// </summary>
	public bool is_payer {
		get;
		set;
	}

	public double bank_balance {
		get;
		set;
	}

	public double experience {
		get;
		set;
	}

	public int level {
		get;
		set;
	}

	public int themesUnlocked {
		get;
		set;
	}

	/// <summary>
	/// ServerTimeManager.instance must exist because the date comes from server time. The static
	/// constructor has already set release_version_cached by the time this runs.
	/// </summary>
	public TrackingEvent() {
		gameId = "dwn";

		machine = HelperMethods.CurrentSlotMachineName;
		release_version = release_version_cached;
		date = ServerTimeManager.instance.GetServerTimeUtcNow(true);
		deviceId = HelperMethods.DeviceId;
	}

	public TrackingEvent(TrackingEventCategory cat)
		: this() 
	{
		this.cat = cat;
	}

	public TrackingEvent(TrackingEventCategory cat, TrackingEventType evt)
		: this() 
	{
		this.cat = cat;
		this.evt = evt;
	}

	/// <summary>
	/// Runs once before the first event and takes the part of AppVersion.BaseVersion before the
	/// first dot as an int; for example, 3.12.0 gives 3. Int32.Parse throws on a non-numeric first
	/// part, which fails the type initializer.
	/// </summary>
	static TrackingEvent() {
		string[] ss = AppVersion.BaseVersion.Split(new char[] {'.'});
		release_version_cached = Int32.Parse(ss[0]);
	}

	/// <summary>
	/// Parsing once means no event has to split the version string again.
	/// </summary>
	private static int release_version_cached;


	//other functionality
	[JsonIgnore]
	public bool dev {
		get;
		set;
	}

	/// <summary>
	/// This is not serialized; TrackingEngine reads it only to log a Facebook purchase when the
	/// value is "IAP".
	/// </summary>
	[JsonIgnore]
	public string mmpName {
		get;
		set;
	}

	public bool success {
		get; set;
	}

	public float secs {
		get;
		set;
	}

	public double usd {
		get;
		set;
	}

	public double discount {
		get; set;
	}

	/// <summary>
	/// The caller's value is kept unless it is zero, in which case UploadUserEvent fills it from
	/// the slot machine's last bet amount, truncated to a whole number.
	/// </summary>
	public ulong bet {
		get;
		set;
	}

	public ulong spins {
		get;
		set;
	}

	public ulong wins {
		get;
		set;
	}

	public ulong coin_source {
		get;
		set;
	}

	public ulong coin_sink {
		get;
		set;
	}

	public ulong exp_source {
		get;
		set;
	}

	public ulong win_multiple {
		get;
		set;
	}

	public ulong win {
		get;
		set;
	}

	public ulong value_add {
		get;
		set;
	}

	public ulong vip_exp_source {
		get;
		set;
	}

	public ulong vip_exp_sink {
		get;
		set;
	}

	public ulong key_source {
		get;
		set;
	}

	public ulong keys {
		get;
		set;
	}

	public ulong vip_bonus {
		get;
		set;
	}

	public ulong vip_exp {
		get;
		set;
	}

	public ulong vip_lvl {
		get;
		set;
	}

	/// <summary>
	/// UploadUserEvent fills this, tournament_length and tournament_key only when they are empty or
	/// zero and the player can play in a tournament. The name becomes "progressive" or
	/// "tournament".
	/// </summary>
	public string tournament {
		get;
		set;
	}

	public int tournament_length {
		get;
		set;
	}

	public ulong tournament_score {
		get;
		set;
	}

	public ulong tournament_rank {
		get;
		set;
	}

	public ulong tournament_gems_source {
		get;
		set;
	}

	public string tournament_key {
		get;
		set;
	}

	/// <summary>
	/// Set at construction from the current slot machine name.
	/// </summary>
	public string machine {
		get;
		set;
	}

	public string previous_machine {
		get;
		set;
	}

	public string feature {
		get;
		set;
	}

	public string reward_1 {
		get;
		set;
	}

	public string reward_2 {
		get;
		set;
	}

	public string store {
		get;
		set;
	}

	public string sku {
		get;
		set;
	}

	public string refer {
		get;
		set;
	}

	public string promo {
		get;
		set;
	}

	public string option {
		get;
		set;
	}

	public string page {
		get;
		set;
	}

	public string dialog {
		get;
		set;
	}

	public string action {
		get;
		set;
	}

	public string TrackerToken {
		get;
		set;
	}

	public string TrackerName {
		get;
		set;
	}

	public string Network {
		get;
		set;
	}

	public string Campaign {
		get;
		set;
	}

	public string AdGroup {
		get;
		set;
	}

	public string Creative {
		get;
		set;
	}

	public string ClickLabel {
		get;
		set;
	}

	public string AdjustDeviceId {
		get;
		set;
	}

	public string AndroidId {
		get;
		set;
	}

	public string segment {
		get;
		set;
	}

	public string interaction {
		get;
		set;
	}

	public string network {
		get;
		set;
	}

	public string is_forced {
		get;
		set;
	}
}
