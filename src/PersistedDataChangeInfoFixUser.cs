/*
 * Change record for a user repair: the operation to run and, for prefix removal, the sku prefix.
 */
using System;

public class PersistedDataChangeInfoFixUser: PersistedDataChangeInfoBase {
	public enum Action {
		RemovePurchasedSkuPrefixes,
		FixUserCollections,
		ResetFreeSpins
	}

    public Action _action; // operation type
    public string _sku_prefix; // used by RemovePurchasedSkuPrefixes

	public PersistedDataChangeInfoFixUser() {
		_isAsync = false;
	}
}
