/*
 * Drives an on-screen credit meter that keeps the real balance apart from the number shown. Awake
 * registers each meter in a static slot by type. The total meter loads its balance from saved
 * data. AddCredits either refreshes the text at once or queues the amount for the
 * ApplyPendingCredits coroutine. That coroutine counts toward the real balance each frame, or in
 * bet-sized steps in classic mode, then snaps to saved coins through FixRounding. Static helpers
 * choose a count-up's length from the win-to-bet ratio, the win type or the big-win clip length.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using System.Collections;

public class CreditBalance : MonoBehaviour
{
	public enum CreditBalanceType
	{
		TotalCredits = 0,
		LastWin,
		BetAmount,
		Other,
        FreeSpin,
    }

    const float _coinMeterUpdateRate = 0.17f;
	/// <summary>
	/// Fallback count-up length in seconds, used when no bet is known, for the Other giver, and
	/// when big-win timings or audio are missing.
	/// </summary>
	public const float DEFAULT_COUNTUP_TIME = 2.0f;

	public CreditBalanceType _type;
	public TextBoxProxy _textBox;
    public string _preText = string.Empty;
    public Transform _coinTarget;
	[HideInInspector]
	public ObscuredDouble _actualCredits;
	[HideInInspector]
	public double _pendingCredits;
	
	/// <summary>
	/// Seconds a count-up lasts; Start turns zero into 1, and ApplyPendingCredits may overwrite it
	/// on each run.
	/// </summary>
	public float _uiUpdateTime = 0.0f;
	
	double __displayedCredits = 0;
	/// <summary>
	/// The setter clamps negatives to zero, so the meter never shows a minus value.
	/// </summary>
	public double _displayedCredits
	{
		get { return __displayedCredits; }
		set 
		{ 
			__displayedCredits = value;
			if (__displayedCredits < 0)
			{
				__displayedCredits = 0;
			}
		}
	}

    [HideInInspector]
    public bool _uiIsUpdating = false;
    [HideInInspector]
    public bool _uiUpdateForceStop = false;
    [HideInInspector]
    public double _animStartCredits = 0;
    public float _fitInWidth;
    public Vector3 _maxSize;

    public static CreditBalance instanceTotalCredits;
    public static CreditBalance instanceLastWin;
    public static CreditBalance instanceBetAmount;
    public static CreditBalance instanceFreeSpin;

    /// <summary>
    /// Each meter claims the static slot for its type, and a later meter of the same type replaces
    /// the earlier one. Only the total meter also becomes the view of the credits model. Other
    /// meters are not registered.
    /// </summary>
    private void Awake()
    {
		switch (_type)
		{
			case CreditBalanceType.LastWin:
				instanceLastWin = this;
				break;
			case CreditBalanceType.TotalCredits:
				instanceTotalCredits = this;
				Brain.instance._credits._view = this;
				break;
			case CreditBalanceType.BetAmount:
				instanceBetAmount = this;
				if (GameSettings.instance._betTextFontSizeOverride > 0)
				{
					_textBox.MaxSize = GameSettings.instance._betTextFontSizeOverride;
				}
				break;
            case CreditBalanceType.FreeSpin:
                instanceFreeSpin = this;
                break;
		}
    }

    /// <summary>
    /// Dereferences SlotMachine.instance, so the machine must exist when this runs.
    /// </summary>
    public static void OnFullyLoaded()
    {
		SlotMachine.instance.OnLoadUi += OnSlotMachineLoad;
		SlotMachine.instance.OnUnloadUi += OnSlotMachineUnload;
    }

	private static void OnSlotMachineLoad(UiManagerSlotMachine ui)
	{
		// Both static meters must be registered by now, since their OnSpinStart methods are bound
		// directly.
		SlotMachine.instance.OnSpinStart += instanceTotalCredits.OnSpinStart;
		SlotMachine.instance.OnSpinStart += instanceLastWin.OnSpinStart;
	}

	private static void OnSlotMachineUnload(UiManagerSlotMachine ui)
	{
		if (SlotMachine.instance != null && instanceTotalCredits != null && instanceLastWin != null)
		{
			SlotMachine.instance.OnSpinStart -= instanceTotalCredits.OnSpinStart;
			SlotMachine.instance.OnSpinStart -= instanceLastWin.OnSpinStart;
		}
	}

    /// <summary>
    /// Unity stops coroutines when the object is disabled, so this finishes any count-up by hand.
    /// The shown value jumps to the real balance and the flags reset. The text is refreshed only if
    /// FixRounding snapped it to saved coins.
    /// </summary>
    void OnDisable()
	{
		_displayedCredits = _actualCredits;
		_pendingCredits = 0;
        _uiIsUpdating = false;
        _uiUpdateForceStop = false;
        if (FixRounding())
        {
            UpdateUiText();
        }
	}

	private void Start()
	{
		// Zero here means unset, so one second is used instead.
		if (_uiUpdateTime == 0.0f)
		{
			_uiUpdateTime = 1;
		}
		
		if (_type == CreditBalanceType.TotalCredits)
		{
            // The persister may appear later, so the total meter polls once per frame until it
            // exists before registering for the data-loaded callback.
            if (DataPersister.instance == null)
            {
                StartCoroutine(WaitForDataPersisterCor());
            }
            else
            {
                DataPersister.instance.AddOnDataLoadedCallback(LoadFromSavedData);
            }
		}
		else
		{
			Reset();
		}
    }

    System.Collections.IEnumerator WaitForDataPersisterCor()
    {
        while (DataPersister.instance == null)
        {
            yield return 1;
        }

        DataPersister.instance.AddOnDataLoadedCallback(LoadFromSavedData);
    }

    /// <summary>
    /// Clears the meter, then adds the saved coin count immediately, so the total shows the saved
    /// balance with no count-up.
    /// </summary>
    private void LoadFromSavedData(PersistedData d)
	{
		Reset();
		
		if (_type == CreditBalanceType.TotalCredits)
		{
			AddCredits(d.numCoins, true);
		}
	}
	
	public void Reset()
	{
		_pendingCredits = 0;
		_actualCredits = 0;
		_displayedCredits = 0;
		_uiIsUpdating = false;
        _uiUpdateForceStop = false;
        UpdateUiText();
	}
	
	public double GetCredits()
	{
		return _actualCredits;
	}

	/// <summary>
	/// Applies only to the total meter, and only when the shown value is within 4 of the saved coin
	/// count. It adopts the saved count, rounds it to a whole number, makes it the real balance
	/// with nothing pending, and returns true. Example: shown 1000.3 against saved 1002.6 becomes
	/// 1003.
	/// </summary>
	bool FixRounding()
	{
        if (this == instanceTotalCredits && Math.Abs(_displayedCredits - DataPersister.instance._data.numCoins) <= 4)
		{
            _displayedCredits = DataPersister.instance._data.numCoins;

            double roundedDisplayedCredits = Math.Round(_displayedCredits);
            double roundDiff = (roundedDisplayedCredits - _displayedCredits);
            if (1 >= roundDiff && roundDiff >= -1)
            {
                _displayedCredits = roundedDisplayedCredits;
            }

			_actualCredits = _displayedCredits;
            _pendingCredits = 0;
            return true;
		}
        return false;
    }
	
	/// <summary>
	/// The real balance changes at once; only the display waits. The pre-text replaces any earlier
	/// one and is empty by default.
	/// </summary>
	public void AddCredits(double amt, bool immediately = false, bool playCoinSounds = false, CreditBalanceModel.Giver giver = CreditBalanceModel.Giver.SlotMachineWin, string preText = "", double betOverride = 0, float timeOverride = 0f, bool forceNonClassic = false)
	{
		_actualCredits += amt;
        _preText = preText;

		if (immediately)
		{
			// During a running count-up the amount is added to its start value instead, so the
			// animation's steps include it right away.
			if (!_uiIsUpdating)
			{
				_displayedCredits = _actualCredits;
                FixRounding();
                UpdateUiText();
            }
			else
			{
				_animStartCredits += amt;
			}
		}
		else
		{
			_pendingCredits += amt;
			// Unity cannot start a coroutine on an inactive object, so the amount then just stays
			// pending. A count-up that is already running keeps the difference it captured, and
			// the new amount shows when it ends by jumping to the real balance.
			if (!_uiIsUpdating && gameObject.activeInHierarchy)
			{
				StartCoroutine(ApplyPendingCredits(playCoinSounds, giver, betOverride, timeOverride, forceNonClassic));
			}
		}
	}
	
	/// <summary>
	/// Zeroes the real balance; without immediately, the shown value animates down to zero.
	/// </summary>
	public void CountDown(bool immediately = false)
	{
		_actualCredits = 0;
		
		if (immediately)
		{
			_displayedCredits = 0;
			UpdateUiText();
		}
		else
		{
			if (!_uiIsUpdating && gameObject.activeInHierarchy)
			{
				StartCoroutine(ApplyPendingCredits(false, CreditBalanceModel.Giver.SlotMachineWin));
			}
		}
	}
	
	IEnumerator ApplyPendingCredits(bool playCoinSounds, CreditBalanceModel.Giver giver, double betOverride = 0, float timeOverride = 0, bool forceNonClassic = false)
	{
		_uiIsUpdating = true;
		
		float timeStart = Time.time;
		// Start and difference are captured once, so amounts added later are not spread over this
		// run.
		_animStartCredits = _displayedCredits;
		double creditDiff = _actualCredits - _displayedCredits;
		
		// Duration: an explicit override wins. Slot-machine wins, or a given bet, use the
		// win-to-bet table, and Other uses the default. Any other giver keeps the previous
		// _uiUpdateTime.
		if (timeOverride > 0)
		{
			_uiUpdateTime = timeOverride;
		}
		else if (giver == CreditBalanceModel.Giver.SlotMachineWin || betOverride > 0)
		{
			_uiUpdateTime = AnimationTimeForWinAmountSpew(Mathf.Abs((float)creditDiff), betOverride);
		}
		else if (giver == CreditBalanceModel.Giver.Other)
		{
			_uiUpdateTime = DEFAULT_COUNTUP_TIME;
		}
		//enable coin sounds
		var lastPlayCoinsSoundsTime = Time.time;
		if (playCoinSounds && GameSettings.instance._isLights)
		{
			SpewManager.instance.LoopCoinAudio(_uiUpdateTime);
		}

		while (true)
		{
            // Progress is squared outside plain classic mode, so the count starts slow. Example:
            // halfway through the time, 0.5 becomes 0.25.
            float percent = (Time.time - timeStart) / _uiUpdateTime;
            if (!GameSettings.instance._isClassic || GameSettings.instance._isLights)
            {
                percent = percent * percent;
            }
			// Without the lights setting, a coin-hit sound plays at most once every 0.1 seconds
			// instead of the looping audio.
			if (playCoinSounds && !GameSettings.instance._isLights && Time.time - lastPlayCoinsSoundsTime > 0.1f)
			{
                AudioPlayer.instance.PlayRandomSoundEffect(AudioPlayer.instance._globalAudio._coinHit, volume: SpewManager.instance._coinHitVolume);

                lastPlayCoinsSoundsTime = Time.time;
			}

			if (_uiUpdateForceStop)
			{
				percent = 1;
			}

            double newDisplayedCredits = 0;
            // Classic mode steps in whole bets. Example: start 100, difference 50, bet 10,
            // progress 0.3 gives diff 15, and Round(1.5) is 2 (to even), plus 1 is 3, so the meter
            // shows 130. Once a step would pass the real balance, progress is set to 1 to end the
            // run.
            if (giver == CreditBalanceModel.Giver.SlotMachineWin
                && GameSettings.instance._isClassic && !forceNonClassic
                && !GameSettings.instance._isLights)
            {
                var diff = creditDiff * percent;
                var betAmount = betOverride > 0 ? betOverride : (double)SlotMachine.instance._model._lastBetAmount;
                if (betAmount > 0)
                {
                    var integerDiff = Math.Round(diff / betAmount) + 1;
                    newDisplayedCredits = _animStartCredits + integerDiff * betAmount;
                }
                else
                {
                    newDisplayedCredits = _animStartCredits + diff;
                }
                if (newDisplayedCredits > _actualCredits)
                {
                    percent = 1;
                }
            }
            else
            {
                newDisplayedCredits = _animStartCredits + creditDiff * percent;
            }

            // Pending reaches zero only when progress hits 1, which ends the loop after the final
            // text update.
            _pendingCredits = _actualCredits - newDisplayedCredits;
            if (percent >= 1)
            {
                _displayedCredits = _actualCredits;
                _pendingCredits = 0;
            }
            else
            {
                _displayedCredits = newDisplayedCredits;
            }

            UpdateUiText();

            if (_pendingCredits != 0)
            {
                // Classic mode waits one coin-sound length between steps, so each bet step lines
                // up with a sound; otherwise the meter updates every frame.
                if (GameSettings.instance._isClassic && !GameSettings.instance._isLights)
                {
                    yield return new WaitForSeconds(AudioPlayer.CLASSIC_COIN_SOUND_LENGTH);
                }
                else
                {
                    yield return null;
                }
            }
            else
            {
                break;
            }
        }

        // After a final snap to saved coins, the flags reset so the next AddCredits can start a
        // new run.
        if (FixRounding()) { UpdateUiText(); }
        _uiIsUpdating = false;
        _animStartCredits = 0;
    }

	/// <summary>
	/// With the big_win tag and the audio-linked setting, returns half a second less than the
	/// big-win clip. Classic mode gives one coin sound per bet's worth, rounded up, so a win of 25
	/// at a bet of 10 takes three sound lengths. Otherwise the time comes from a ratio table scaled
	/// by the game's multiplier.
	/// </summary>
	public static float AnimationTimeForWinAmountSpew(double winAmount, double overrideBetAmount = 0, string tag = "")
	{
		if (tag == "big_win" && GameSettings.instance._animationSettings._bigWinCountUpTimeDependsOnAudioClipLength)
		{
			return AnimationTimeFromAudioClip() - 0.5f;
		}

		if (GameSettings.instance._isClassic)
		{
			var betAmount = overrideBetAmount > 0 ? overrideBetAmount : (double)SlotMachine.instance._model._lastBetAmount;
			if (betAmount <= 0)
			{
				return DEFAULT_COUNTUP_TIME;
			}

			float coinCount = (float)(winAmount / betAmount);
			int coinCountInt = Mathf.CeilToInt(coinCount);

			float minTime = coinCountInt * AudioPlayer.CLASSIC_COIN_SOUND_LENGTH;

			return minTime;
		}
		
		// Outside classic mode the override bet is not used; the model's last bet sets the ratio.
		if (SlotMachine.instance._model._lastBetAmount <= 0)
		{
			return DEFAULT_COUNTUP_TIME;
		}

		// Example: a win of 30 at a bet of 10 gives ratio 3, in the [3,4) band, so 2.5 seconds
		// before the multiplier. A ratio of zero or below keeps the starting 2.5.
		float ratio = (float)(winAmount / SlotMachine.instance._model._lastBetAmount);
		float durationSpeedUp = 2.5f;

		if (ratio > 0 && ratio < 0.25f)
		{
			durationSpeedUp = 0.5f;
		}
		else if (ratio >= 0.25f && ratio < 0.5f)
		{
			durationSpeedUp = 0.75f;
		}
		else if (ratio >= 0.5f && ratio < 1f)
		{
			durationSpeedUp = 1f;
		}
		else if (ratio >= 1f && ratio < 2f)
		{
			durationSpeedUp = 1.5f;
		}
		else if (ratio >= 2f && ratio < 3f)
		{
			durationSpeedUp = 2f;
		}
		else if (ratio >= 3f && ratio < 4f)
		{
			durationSpeedUp = 2.5f;
		}
		else if (ratio >= 4f && ratio < 5f)
		{
			durationSpeedUp = 3f;
		}
		else if (ratio >= 5f && ratio < 6f)
		{
			durationSpeedUp = 10f;
		}
		else if (ratio >= 6f && ratio < 7.5f)
		{
			durationSpeedUp = 10f;
		}
		else if (ratio >= 7.5f && ratio < 10f)
		{
			durationSpeedUp = 10f;
		}
		else if (ratio >= 10f && ratio < 20f)
		{
			durationSpeedUp = 15f;
		}
		else if (ratio >= 20f && ratio < 50f)
		{
			durationSpeedUp = 15f;
		}
		else if (ratio >= 50)
		{
			durationSpeedUp = 30f;
		}

		durationSpeedUp *= GameSettings.instance._coinAnimationTimeMulitiplier;

		return durationSpeedUp;
	}

	/// <summary>
	/// Returns the clip-based time for the big_win tag when configured, otherwise the per-type time
	/// from animation settings. Unknown types log an error and use the default.
	/// </summary>
	public static float AnimationTimeForWinAmountCountUp(BigWinText.BigWinType winType, string tag = "")
	{
        if (tag == "big_win"
            && GameSettings.instance._animationSettings._bigWinCountUpTimeDependsOnAudioClipLength)
		{
            return AnimationTimeFromAudioClip() - 0.5f;
		}

        return AnimationTimeDefault(winType);
    }

    private static float AnimationTimeDefault(BigWinText.BigWinType winType)
    {
        switch (winType)
        {
            case BigWinText.BigWinType.Big:
                return GameSettings.instance._animationSettings._bigWinAnimationTime;
            case BigWinText.BigWinType.Mega:
                return GameSettings.instance._animationSettings._megaWinAnimationTime;
            case BigWinText.BigWinType.Epic:
                return GameSettings.instance._animationSettings._epicWinAnimationTime;
            default:
                FC.Debug.LogError("Big Win animation times not set in GameSettings.AnimationSettings");
                return DEFAULT_COUNTUP_TIME;
        }
    }

    /// <summary>
    /// Falls back to the default when no big-win sound or clip is set.
    /// </summary>
    private static float AnimationTimeFromAudioClip()
    {
        if (AudioPlayer.instance._globalAudio._bigWinSound != null
            && AudioPlayer.instance._globalAudio._bigWinSound._audioClip != null)
        {
            return AudioPlayer.instance._globalAudio._bigWinSound._audioClip.length;
        }
        return DEFAULT_COUNTUP_TIME;
    }

    /// <summary>
    /// True when the win is more than five times the last bet.
    /// </summary>
    public static bool PlayCoinsLoopSoundForWinAmount(double winAmount)
	{
		float ratio = (float)(winAmount / SlotMachine.instance._model._lastBetAmount);
		return ratio > 5f;
	}
	
	/// <summary>
	/// Clears a stop request so the next count-up animates normally.
	/// </summary>
	void OnSpinStart()
	{
		_uiUpdateForceStop = false;
	}
	
	/// <summary>
	/// The running count-up ends at its next step.
	/// </summary>
	public void StopCreditsAnimation()
	{
		_uiUpdateForceStop = true;
	}

	/// <summary>
	/// Shows the whole-number part with group separators, so 12345.9 becomes 12,345 in an English
	/// culture. The pre-text comes first, and NaN shows as 0.
	/// </summary>
	void UpdateUiText()
	{
		string str;
        if (double.IsNaN(_displayedCredits))
        {
            str = "0";
        }
        else
        {
            str = Math.Truncate(_displayedCredits).ToString("N0");
        }
        if (_textBox != null)
		{
			_textBox.text = _preText + str;
		}
	}

	public void OnReParent()
	{
        // Re-parenting stops the count-up: the meter jumps to the real value, as when disabled.
        StopAllCoroutines();
        OnDisable();
        UpdateUiText();
    }
}
