/*
 * VIP change record: decay, point grant or shut-down action, with its time.
 */
using System;

public class PersistedDataChangeInfoVip : PersistedDataChangeInfoBase {
	public new const string VIP_POINT_GRANT_CLAIMED_KEY = "vip_point_grant_claimed";

	public enum Action {
		Decay,
		GrantPoints,
		ShutDownAllThemesUnlocked
	}
	
	public Action _action;
	public DateTime _actionTime;
	
	public PersistedDataChangeInfoVip() {
		_isAsync = false;
	}
}
