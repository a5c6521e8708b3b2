/*
 * Runs a daily prize schedule keyed to UTC calendar days. The constructor fixes the start day,
 * GetDailyPrizeIndex turns the day offset into an index into dailyPrizes while today is unclaimed,
 * and SetTodayClaimed blocks further claims until the next UTC day.
 */
using System;

public class ConsecPromoInfo
{
	public string _promoId;

	public DateTime startDate;

	public DateTime lastClaimedDate;

	public PromoInfo.ComboInfo[] dailyPrizes;

	public ConsecPromoInfo()
	{
	}

	public ConsecPromoInfo(string promoId, PromoInfo.ComboInfo[] comboInfo)
	{
		_promoId = promoId;
		dailyPrizes = comboInfo;
		startDate = DateTime.UtcNow.Date;
		// Since the start day counts as claimed, the first day returns -1 and the next day returns
		// index 1.
		lastClaimedDate = startDate;
	}

	public int GetDailyPrizeIndex()
	{
		DateTime date = DateTime.UtcNow.Date;
		if (date > lastClaimedDate)
		{
			int result = (date - startDate).Days;
			if (result >= dailyPrizes.Length)
			{
				return -1;
			}
			return result;
		}
		return -1;
	}

	public void SetTodayClaimed()
	{
		lastClaimedDate = DateTime.UtcNow.Date;
	}

	public bool IsOver()
	{
		int days = (DateTime.UtcNow.Date - startDate).Days;
		return days >= dailyPrizes.Length;
	}
}
