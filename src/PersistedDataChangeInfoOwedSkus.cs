/*
 * Change record that adds or removes one owed sku.
 */
using System;

public class PersistedDataChangeInfoOwedSkus: PersistedDataChangeInfoBase {
	public enum Action {
		Add,
		Remove
	}

	public string _sku;
	public Action _action;

	public PersistedDataChangeInfoOwedSkus() {
		_isAsync = false;
	}
}
