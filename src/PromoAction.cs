/*
 * Parses dash-separated action strings into typed promo effects. Buff and NewUnlockCost actions
 * get a server-time end time and are stored as passives in persisted data. The static helpers drop
 * expired passives and combine the rest into a buff multiplier or the lowest key unlock cost.
 * ShowLimit keeps a persisted count of shows for each promo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PromoAction
{
	public enum ActionType
	{
		None,
		Buff,
		TryEnterMachine,
		NewUnlockCost,
		WheelSpin,
		OpenAppPage,
		ShowLimit
	}

	public enum GiftType
	{
		None,
		Coins,
		Exp,
		Keys,
		Gems
	}

	/// <summary>
	/// Holds an ActionType as an int. The literals 1, 3 and 6 below are Buff, NewUnlockCost and
	/// ShowLimit by enum order.
	/// </summary>
	public int _type;

	public int _gift;

	public double _amount;

	public double _minutes;

	public double _buffModifier;

	public List<string> _themeIds;

	public DateTime _endTime;

	private string _promoId;

	public PromoAction()
	{
	}

	public PromoAction(string promoId, string action)
	{
		if (!string.IsNullOrEmpty(action))
		{
			_promoId = promoId;
			_gift = 0;
			int num = 0;
			// For example "Buff-Coins-50-60-all" gives gift Coins, modifier 50, 60 minutes and
			// themes ["all"]. A string with too few fields throws IndexOutOfRangeException.
			string[] array = action.Split('-');
			ActionType result = ActionType.None;
			// An unrecognised first token leaves _type at 0, which is None.
			if (HelperMethods.TryParseEnum<ActionType>(array[num++], out result, false))
			{
				_type = (int)result;
				switch (result)
				{
				case ActionType.Buff:
					_gift = (int)HelperMethods.ParseEnum<GiftType>(array[num++], false);
					_buffModifier = double.Parse(array[num++]);
					_minutes = double.Parse(array[num++]);
					// Every field left after the fixed ones becomes a theme id.
					ParseThemes(num, array);
					break;
				case ActionType.TryEnterMachine:
					ParseThemes(num, array);
					break;
				case ActionType.NewUnlockCost:
					_amount = double.Parse(array[num++]);
					_minutes = double.Parse(array[num++]);
					ParseThemes(num, array);
					break;
				case ActionType.ShowLimit:
					_amount = double.Parse(array[num++]);
					break;
				}
			}
		}
	}

	public string ToStringSpecial()
	{
		return $"ActionType({(ActionType)_type}), GiftType({(GiftType)_gift}), Amount({_amount}), Duration({_minutes}), BuffMod({_buffModifier}%), ThemeIds({string.Join(",", _themeIds.ToArray())}), EndTime({_endTime})";
	}

	private void ParseThemes(int startIndex, string[] data)
	{
		List<string> list = new List<string>();
		for (int i = startIndex; i < data.Length; i++)
		{
			list.Add(data[i]);
		}
		_themeIds = list;
	}

	/// <summary>
	/// Matches only the exact spellings "all" and "All" as wildcards.
	/// </summary>
	public bool ContainsTheme(string themeId)
	{
		if (_themeIds == null || _themeIds.Count == 0)
		{
			return false;
		}
		return _themeIds.Contains("all") || _themeIds.Contains("All") || _themeIds.Contains(themeId);
	}

	public bool IsValid()
	{
		if (_type == 6)
		{
			PersistedDataLog log = PersistedDataLog.GetLog();
			// With _amount 3 and a logged count of 3, the action is no longer valid.
			if (log.shownPromoLog.ContainsKey(_promoId) && log.shownPromoLog[_promoId] >= _amount)
			{
				Debug.Log((object)("PromoAction: ShowLimit reached for promo " + _promoId));
				return false;
			}
		}
		bool flag = false;
		// An action with no theme ids is valid for every theme.
		if (_themeIds == null || _themeIds.Count == 0)
		{
			flag = true;
		}
		else
		{
			for (int i = 0; i < _themeIds.Count; i++)
			{
				string text = _themeIds[i];
				if (text.ToLower() == "all" || UiManager.instance.IsThemeValidForGame(text))
				{
					flag = true;
					break;
				}
			}
		}
		if (!flag)
		{
			global::UnityEngine.Debug.Log(string.Concat("PromoAction: no valid theme ids for action ", (ActionType)_type, " for promo ", _promoId));
		}
		return flag;
	}

	public void TriggerAction()
	{
		switch ((ActionType)_type)
		{
		case ActionType.Buff:
		case ActionType.NewUnlockCost:
			// The end time comes from server time. With _minutes at 60, the passive lasts one hour
			// from the trigger.
			_endTime = ServerTimeManager.instance.GetServerTimeUtcNow(false).AddMinutes(_minutes);
			DataPersister.instance._data.AddPassivePromoAction(this);
			DataPersister.instance.SaveData();
			break;
		case ActionType.TryEnterMachine:
			// Only the first listed theme is used.
			UILobby.instance.SelectTheme(_themeIds[0], true, 1f, true, false);
			break;
		case ActionType.WheelSpin:
			Debug.LogError((object)"PromoAction: WheelSpin not supported yet");
			break;
		case ActionType.OpenAppPage:
			global::UnityEngine.Application.OpenURL(string.Format("market://details?id={0}", "com.dortarex.deluxewinneonslots"));
			break;
		case ActionType.ShowLimit:
		{
			PersistedDataLog log = PersistedDataLog.GetLog();
			if (!log.shownPromoLog.ContainsKey(_promoId))
			{
				// Seeds the counter so the increment below always finds a key.
				log.shownPromoLog.Add(_promoId, 0);
			}
			log.shownPromoLog[_promoId]++;
			break;
		}
		}
	}

	public double GetBuffMod(GiftType buffType)
	{
		if (_type == 1 && _gift == (int)buffType && ContainsTheme(SlotMachine.instance._themeId))
		{
			// The modifier is a percentage, so 50 adds 0.5.
			return _buffModifier / 100.0;
		}
		return 0.0;
	}

	public static void CheckPassives(Action<PromoAction> cb)
	{
		PersistedData data = DataPersister.instance._data;
		if (data.passivePromoActions != null)
		{
			DateTime update = ServerTimeManager.instance.GetServerTimeUtcNow(false);
			// Works on a copy and writes it back as the array. The num-- after RemoveAt keeps the
			// loop on the element that shifted into place.
			List<PromoAction> list = data.passivePromoActions.ToList();
			for (int num = 0; num < list.Count; num++)
			{
				// Expired actions are removed and never passed to the callback.
				if (update > list[num]._endTime)
				{
					list.RemoveAt(num--);
				}
				else if (cb != null)
				{
					cb(list[num]);
				}
			}
			data.passivePromoActions = list.ToArray();
		}
	}

	public static double GetPassiveBuffMod(GiftType buffType)
	{
		// Starts at 1.0 and adds each matching buff. Active coin buffs of 50 and 25 give 1.75.
		double mod = 1.0;
		CheckPassives(delegate(PromoAction action)
		{
			mod += action.GetBuffMod(buffType);
		});
		return mod;
	}

	public static int GetPassiveUnlockCost(string themeId)
	{
		// -1 means no override, and it is returned at once when tuning data has not been
		// downloaded.
		int keyCost = -1;
		if (!TuningDataManager.instance._tuningDataDownloaded)
		{
			return keyCost;
		}
		CheckPassives(delegate(PromoAction action)
		{
			// The lowest matching amount wins. Passives of 10 and 5 keys give 5.
			if (action._type == 3 && action.ContainsTheme(themeId) && (keyCost == -1 || action._amount < (double)keyCost))
			{
				keyCost = (int)action._amount;
			}
		});
		return keyCost;
	}
}
