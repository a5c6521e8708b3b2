/*
 * Gift change record (claim, tournament claim or Facebook send) with the gifts and social state
 * involved.
 */
using System;

public class PersistedDataChangeInfoGift : PersistedDataChangeInfoBase {
	public enum Action {
		ClaimGiftBoxGift,
		ClaimTournamentGift,
		SendFacebookGift
	}

	public Action _action;
	public DateTime _actionTime;
	public FreeGifts _gift;
	public bool _fbLoggedIn;
	public int _numFriends;
	public FreeGifts _tournamentGift1;
	public FreeGifts _tournamentGift2;
	public TreasurePrizeType _prizeType;
	public string _senderFbId; // For received gifts

 	/// <summary>
 	/// Marked asynchronous, unlike most synchronous change records.
 	/// </summary>
 	public PersistedDataChangeInfoGift() {
 		_isAsync = true;
    }
}
