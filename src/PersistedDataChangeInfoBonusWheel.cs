/*
 * Bonus wheel spin record (boost, slice count, time, offset, social state), plus static helpers
 * that set or remove a "day advanced" flag in the Brain's generic key-value collection.
 */
using System;
using System.Collections.Generic;

public class PersistedDataChangeInfoBonusWheel: PersistedDataChangeInfoBase {
	private const string ADVANCE_ONE_DAY_KEY = "bonus_wheel_advanced_day";

	public TreasurePrizeType _boostType;
	public int _numSlices;
	public DateTime _spinningTime;
	public TimeSpan _timeOffset;
	public bool _fbLoggedIn;
	public int _numFriends;

	public PersistedDataChangeInfoBonusWheel() {
		_isAsync = false;
	}

	/// <summary>
	/// Writes true under the flag key; RecetAdvance removes that key.
	/// </summary>
	public static void AdvanceOneDay(Brain brain) {
		brain.GetGenericKeyValueCollection().Set<bool>(ADVANCE_ONE_DAY_KEY, true);
	}

	public static void RecetAdvance(Brain brain) {
		brain.GetGenericKeyValueCollection().Remove(ADVANCE_ONE_DAY_KEY);
	}
}
