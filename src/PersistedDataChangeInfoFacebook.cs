/*
 * Facebook change record (connect or info update) with its time, id and friend count, plus a
 * builder for the connection reward gift.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;

public class PersistedDataChangeInfoFacebook: PersistedDataChangeInfoBase {
	public enum Action {
		ConnectToFacebook,
		InfoUpdate
	}

	public Action _action;
	public DateTime _actionTime;
	public string _fbId;
	public int _numFriends;  

	public PersistedDataChangeInfoFacebook() {
		_isAsync = false;
	}

	/// <summary>
	/// Builds a client-only gift that bypasses gift limits, taking its guid and coin quantity from
	/// the Brain's game constants.
	/// </summary>
	public static FreeGifts GiftForConnection(Brain brain, DateTime creationTime) {
		var data = new FreeGifts {
			giftDescription = "Thanks for connecting to Facebook!",
			giftGuid = brain._gameConsts.ON_CONNECTED_GIFT_GUID,
			giftSource = TrackingEventSub1.fb_connect.ToString(),
			isClientOnly = true,
			bypassGiftLimits = true,
			prizeId = 1001,
			quantity = brain._gameConsts.ON_CONNECTED_COIN_BONUS
		};
		// Set after the initializer, so the caller's time becomes the gift's creation date.
		data.createdDate = creationTime;
		return data;
	}
}
