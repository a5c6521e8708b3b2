/*
 * Shows today's streak reward window. Init looks up the current day's combo from the streak info,
 * spawns one prize tile for each reward kind with a positive amount, and scales the progress bar.
 * ClaimPrizes later reads the same day's combo, grants it, marks today as claimed and hides the
 * window.
 */
using UnityEngine;
using TMPro;

public class DailyStreakReward : FullScreenWindow {
	public TreasurePrizeUguiLayout _prizePrefab;
	public Transform _prizeRoot;
	public TextMeshProUGUI _progressText;
	public RectTransform _progressBar;

	private ConsecPromoInfo _consecInfo;

	public void Init(ConsecPromoInfo consecInfo)
	{
		// init prizes
		_consecInfo = consecInfo;
		int daysInStreak = _consecInfo.GetDailyPrizeIndex();
		PromoInfo.ComboInfo prize = consecInfo.dailyPrizes[daysInStreak];

		// coins
		double coinAmount = prize._coinAmount;
		if (coinAmount > 0.0)
		{
			this.CreatePrize(TreasurePrizeType.CoinVariableAmount, coinAmount);
		}

		// experience
		double expAmount = prize._expAmount;
		if (expAmount > 0.0)
		{
			this.CreatePrize(TreasurePrizeType.ExperienceVariableAmount, expAmount);	
		}

		// vip point
		int vipAmount = prize._vipPoints;
		if (vipAmount > 0)
		{
			this.CreatePrize(TreasurePrizeType.VIPPoints, vipAmount);	
		}

		// key
		int keyAmount = prize._keyAmount;
		if (keyAmount > 0)
		{
			this.CreatePrize(TreasurePrizeType.Key, keyAmount);	
		}

		// progress bar
		this._progressText.text = string.Format("{0}/{1} Days", daysInStreak + 1, consecInfo.dailyPrizes.Length);
		// This is the fraction of the streak reached, counting today. For example, index 2 of 7
		// prizes gives 3/7, so the bar keeps about 43% of its current width.
		float num = ((float)(daysInStreak + 1)) / ((float)consecInfo.dailyPrizes.Length);
		this._progressBar.sizeDelta = new Vector2(this._progressBar.sizeDelta.x * num, this._progressBar.sizeDelta.y);

		DoneLoading();
	}

	private void CreatePrize(TreasurePrizeType type, double amount) {
		// Each tile is created unparented and then moved under the prize root. Tiles are therefore
		// added in the order the reward kinds are checked: coins, experience, VIP points, then
		// keys.
		var prize = Instantiate(this._prizePrefab);
		prize.Init(type, amount);
		prize.transform.SetParent(this._prizeRoot);
	}

	public void ClaimPrizes()
	{
		int num = this._consecInfo.GetDailyPrizeIndex();
		PromoInfo.ComboInfo comboInfo = this._consecInfo.dailyPrizes[num];
		FullScreenPromo.GiveCreditsForPurchase(Promo.GetIAPPackageData(comboInfo), null, comboInfo);
		this._consecInfo.SetTodayClaimed();
		this.Hide();
	}
}
