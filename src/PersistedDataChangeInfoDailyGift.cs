/*
 * Daily gift collection record with its time and time offset.
 */
using System;

public class PersistedDataChangeInfoDailyGift: PersistedDataChangeInfoBase {
	public DateTime _collectionTime;
	public TimeSpan _timeOffset;

	public PersistedDataChangeInfoDailyGift() {
		_isAsync = false;
	}
}
