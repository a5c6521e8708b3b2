/*
 * Collects the outcome of one spin: payout, XP, awarded free, special and minigame plays, payline
 * lists and a per-mechanic key/value store. The constructor reads the ordered reels from the
 * SlotMachine singleton, so an instance can only be built once that model exists.
 * GetExpectedTotalPayout turns awarded extra plays into an estimated value using the theme's
 * tuning numbers.
 */
using System.Collections.Generic;

public class SpinResultSummary
{
	public double _totalPayout;
	public double _totalXp;

	public int _freeSpins;
	public int _specialSpins;
	public int _minigamePlays;

	public PaylineResult _bonusXp;
	public string _tournamentKey = string.Empty;
	public double _tournamentPoints = 0;
	public double _bigWinIgnoredPayout;

	//JACKPOT
	public bool _jackpot;
	//END JACKPOT

	public OrderedReels _orderedReels { get; private set; }
	public List<PaylineResult> _freeSpinsPaylines = new List<PaylineResult>();
	public List<PaylineResult> _minigamePaylines = new List<PaylineResult>();
	//JACKPOT
	public List<PaylineResult> _jackpotPaylines = new List<PaylineResult>();
	//END JACKPOT

	public bool[] _lockedReels;

	/// <summary>
	/// Values are stored as object. The Get methods cast them back to T, so reading a key as a
	/// different type than it was written with throws InvalidCastException.
	/// </summary>
	private Dictionary<string, object> _mechanicData = new Dictionary<string, object>();

	public string _forcedResult;

	public SpinResultSummary()
	{
		_orderedReels = SlotMachine.instance._model._symbolCollectionManagerModel.GetReelsConfig();
	}

	public SpinResultSummary(double payout) : this()
	{
		_totalPayout = payout;
	}

	public bool _containsAnyWin
	{
		get { return _totalPayout > 0 || _freeSpins > 0 || _minigamePlays > 0 || _tournamentPoints > 0 || _jackpot;}
	}

	public void SetMechanicData<T>(string key, T value)
	{
		if (!_mechanicData.ContainsKey(key)) _mechanicData.Add(key, value);
		else _mechanicData[key] = value;
	}

	public T GetMechanicData<T>(string key)
	{
		object data;
		if (!_mechanicData.TryGetValue(key, out data)) return default(T);
		return (T) data;
	}

	public bool TryGetMechanicData<T>(string key, out T rt)
	{
		object data;
		if (_mechanicData.TryGetValue(key, out data))
		{
			rt = (T)data;
			return true;
		}

		rt = default(T);
		return false;
	}

	/// <summary>
	/// For each kind of play awarded, adds bet times count times the theme's per-play expectation.
	/// A setting of zero or less falls back to 1 for spins and 10 for minigames. Example: payout
	/// 50, bet 10 and 2 free spins with no setting give 50 + 10*2*1 = 70.
	/// </summary>
	public double GetExpectedTotalPayout(SlotMachineModel model, double betAmount)
	{
		double expected = _totalPayout;

		if (_freeSpins > 0)
		{
			if (model._themeConfig._expectedWinPerFreeSpin > 0)
				expected += betAmount * _freeSpins * model._themeConfig._expectedWinPerFreeSpin;
			else
				expected += betAmount * _freeSpins * 1.0; //Assume one bet? Ehh.
		}

		if (_specialSpins > 0)
		{
			if (model._themeConfig._expectedWinPerSpecialSpin > 0)
				expected += betAmount * _specialSpins * model._themeConfig._expectedWinPerSpecialSpin;
			else
				expected += betAmount * _specialSpins * 1.0; //Assume one bet? Ehh.
		}

		if (_minigamePlays > 0)
		{
			if (model._themeConfig._expectedWinFromBonus > 0)
				expected += betAmount * _minigamePlays * model._themeConfig._expectedWinFromBonus;
			else
				expected += betAmount * _minigamePlays * 10f; //Best guess... Sloppy?
		}

		return expected;
	}
}
