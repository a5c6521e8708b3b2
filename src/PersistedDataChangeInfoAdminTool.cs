/*
 * Record of an admin-tool change: which action was taken, when, and the key amount and collection
 * window it uses.
 */
using System;

public class PersistedDataChangeInfoAdminTool: PersistedDataChangeInfoBase {
	public enum Action {
		NextTheme,
		IncreaseVipLevel,
		AddKeys,
		ResetKeys
	}

	public Action _action;
	public DateTime _actionTime;
	public int _keysAmount;
	public int _maxCollectionWindowId;
	
	public PersistedDataChangeInfoAdminTool() {
		_isAsync = false;
	}
}
