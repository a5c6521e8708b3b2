/*
 * Drives the piggy bank screen: it shows the saved-up coins, VIP points and price, and runs the
 * purchase that breaks the bank open. BeforeShow registers this window's store callbacks and fills
 * the UI from the shared piggy bank model, and BeforeClose removes those callbacks again. A
 * purchase runs through PurchaseToBreakPiggyBank, then DoPurchase and IAPManager.Purchase, and
 * ends in PurchaseSuccess or PurchaseError. The _doingPurchase flag spans that whole round trip.
 * It blocks a second purchase and is reported by Advance. The static helpers are used without an
 * open window to decide whether the piggy bank should be highlighted or offered.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Debug = ZENLANIX.Debug;
using TMPro;
using DG.Tweening;

public class PiggyBankWindow : FullScreenWindow 
{
	// This will be true before the Piggy Bank window shows but after a purchase is completed and the reward items are dispersed.
	public static bool _cancelShowingCoinstore = false;
	/// <summary>
	/// Set and read only outside this class; nothing here touches it.
	/// </summary>
	public static bool _triedShowingPiggyBankBeforeIapScreen;

	public TextMeshProUGUI _valueText;
	public TextMeshProUGUI _coinText;
	public TextMeshProUGUI _vipPointsText;
	public TextMeshProUGUI _breakOpenForSkuText;
	public Transform _piggyImage;
	public ParticleSystem _coinParticleSystem;
	public float _waitTimeForIdleAnim;
	public float _piggyAnimTime;
	public float _piggyShakeStrength;
	public float _piggyShakeElasticity;
	public int _piggyShakeVibrato;

	/// <summary>
	/// One-shot close callback. BeforeShow attaches it to the next window shown and then clears it,
	/// so it fires for one showing only.
	/// </summary>
	public static System.Action _onCloseCallback;

	/// <summary>
	/// Set in Start to the most recently started window.
	/// </summary>
	public static PiggyBankWindow instance;

	PiggyBankModel _model;

	/// <summary>
	/// True from the moment DoPurchase begins until PurchaseSuccess or PurchaseError ends the
	/// purchase. It stops purchases from overlapping.
	/// </summary>
	bool _doingPurchase = false;
	/// <summary>
	/// The SKU being bought. SetUpUi sets it from the model, and CheckForUnconsumedPurchases can
	/// replace it with an owed SKU.
	/// </summary>
	string _currentSku;

	public override void Start()
	{
		instance = this;
		base.Start();
		DoneLoading();
	}

	protected override void BeforeShow()
	{
		base.BeforeShow();

		// Registered on every show and removed in BeforeClose, so store results only reach this
		// window while it is open.
		IAPManager.instance.AddCallbacks(PurchaseSuccess, PurchaseError, CheckForUnconsumedPurchases);

		_model = Brain.instance._piggyBankModel;

		SetUpUi();

		// The static callback is moved onto this showing and cleared at once. A later show without
		// a new callback adds nothing.
		if (_onCloseCallback != null)
		{
			AddOnCloseCallback(_onCloseCallback);
			_onCloseCallback = null;
		}
	}

	/// <summary>
	/// Needs _model to be set first, which BeforeShow does. Prefers the store's localized price
	/// string for the SKU and falls back to "$" plus the model's dollar value when the store has no
	/// price for it yet.
	/// </summary>
	public void SetUpUi()
	{
		_coinText.text = _model.PiggyBankCoinTotal.ToString("N0");
		_vipPointsText.text =  "+" + _model.CurrentVipPointsForPurchase.ToString("N0") + " VIP POINTS";

		// Case: Set up the Break Now button with a monetary price based appropriately.
		_currentSku = "" + _model.CurrentPurchaseSku;

		if (IAPManager.instance != null && IAPManager.instance._skuPrices != null && IAPManager.instance._skuPrices.ContainsKey(_currentSku))
		{
			_breakOpenForSkuText.text = "BREAK NOW FOR " + IAPManager.instance._skuPrices[_currentSku];
		}
		else
		{
			_breakOpenForSkuText.text = "BREAK NOW FOR $" + _model.CurrentDollarValue;
		}

		// Case: Set up  the corresponding text at the top of the piggy bank window for _currentCoinsPerDollar.
		int coinValueInCoins;
		// The value banner is shown only when the coin value beats the plain price, without the
		// OOC multiplier. Its active state later decides whether AfterShow starts the idle
		// animation.
		if (IsValueGreaterThanPrice(out coinValueInCoins))
		{
			_valueText.gameObject.SetActive(true);
			_valueText.text = "$" + coinValueInCoins + " value!";
		}
		else
		{
			_valueText.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Determines whether this instance is value greater than price.
	/// </summary>
	/// <returns>Not coinValueInCoins, but rather if the value in dollars of the coinValueInCoins
	/// is greater than the total asking price.</returns>
	public static bool IsValueGreaterThanPrice(out int val, bool checkOOCMultiplier = false)
	{
		val = 0;

		PiggyBankModel pbModel = Brain.instance._piggyBankModel;
		if (pbModel == null)
		{
			Debug.LogError("Piggy bank model is null.");
			return false;
		}

		val = pbModel.CalculateCoinValue();
		float num = checkOOCMultiplier ? float.Parse(pbModel.CurrentDollarValue) * pbModel.CurrentOocMultiplier : float.Parse(pbModel.CurrentDollarValue);

		return val > num;
	}

	/// <summary>
	/// Convenience overload for callers that only need the comparison and not the coin value.
	/// </summary>
	public static bool IsValueGreaterThanPrice(bool checkOOCMultiplier = false)
	{
		int val;
		return IsValueGreaterThanPrice(out val, checkOOCMultiplier);
	}

	public static bool ShouldShowPiggyBankOnCreditButtonClick()
	{
		// True only when the slot machine reports the player out of coins and the highlight rules
		// in ShouldHighlightPiggyBank also pass.
		return SlotMachine.instance.CheckForOutOfCoins(false, false) && ShouldHighlightPiggyBank();
	}

	/// <summary>
	/// Determines whether this instance should highlight piggy bank.
	/// </summary>
	/// <returns><c>true</c> if this instance should highlight the piggy bank; otherwise, <c>false</c>.</returns>
	public static bool ShouldHighlightPiggyBank()
	{
		PiggyBankModel pbModel = Brain.instance._piggyBankModel;
		if (pbModel == null || !pbModel.IsPiggyBankDataReady)
		{
			return false;
		}

		if (pbModel.UseOocLogic)
		{
			if (!pbModel.UseOOCLogicForPayers && Brain.instance.IsPayer())
			{
				return false;
			}

			if (IsValueGreaterThanPrice(true))
			{
				return true;
			}
		}

		return false;
	}

	protected override void AfterShow()
	{
		base.AfterShow();

		if (_valueText.gameObject.activeSelf)
		{
			// Loops without end. Only StopAllCoroutines in PurchaseSuccess or PurchaseError, or
			// Unity stopping the object's coroutines, ends it.
			StartCoroutine(PlayPiggyIdleAnimation());		
		}

		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.piggy_bank)
		{
			interaction = "view/open",
			sku = _currentSku
		}, true);
		IAPManager.instance.RefreshPurchaseData();
	}

	IEnumerator PlayPiggyIdleAnimation()
	{
		while (true)
		{
			_piggyImage.DOPunchRotation(new Vector3(0, 0, _piggyShakeStrength), _piggyAnimTime,  _piggyShakeVibrato, _piggyShakeElasticity);
			_coinParticleSystem.time = 0;
			_coinParticleSystem.Play();
			yield return new WaitForSeconds(_waitTimeForIdleAnim);
		}
	}

	/// <summary>
	/// Reports true while a state transition runs or a purchase is pending. The base class decides
	/// what that value holds back.
	/// </summary>
	protected override bool Advance()
	{
		if (_inStateTransition)
		{
			return true;
		}

		return _doingPurchase;
	}

	public void PurchaseToBreakPiggyBank()
	{
		StartCoroutine(DoPurchase());
	}

	IEnumerator DoPurchase()
	{
		// Case: already in progress.
		if (_doingPurchase)
		{
			yield break;
		}
		
		// Case: nothing is in progress, and the user wants to purchase a sku.
		_doingPurchase = true;
		// Waits one frame before the tracking event and the store call.
		yield return 1;

		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.piggy_bank)
		{
			interaction = "click",
			sku = _currentSku
		}, true);
		IAPManager.instance.Purchase(new PurchaseRequest(_currentSku), GetTrackingEvent(_currentSku));
	}

	TrackingEvent GetTrackingEvent(string sku)
	{
		return new TrackingEvent(TrackingEventCategory.purchase, TrackingEventType.piggy_bank)
		{
			interaction = "purchase",
			sku = _currentSku,
			usd = float.Parse(_model.CurrentDollarValue),
			vip_exp_source = (ulong)_model.CurrentVipPointsForPurchase,
			coin_source = (ulong)_model.PiggyBankCoinTotal,
			secs = Time.time - _windowOpenTime
		};
	}

	void PurchaseSuccess(IAPManager.GenericStoreProduct product)
	{
		string productId = product.productId;

		// Case: we're still waiting for a purchase, but this successful iap is for something else. Do nothing.
		if (StringExtensions.IsEmpty(_currentSku) || _currentSku != productId)
		{
			return;
		}

		if (!_doingPurchase)
		{
			return;
		}

		// A success that arrives while the window is hidden or transitioning grants nothing here.
		// It clears the flag and hands the SKU to the store's pending-SKU dialog instead.
		if (!_shown || _inStateTransition)
		{
			string error = "PiggyBankWindow: purchase success but our window is closed. " + _shown;
			RemoteSaves.instance.UploadUserError("IAP", error);
			_doingPurchase = false;
			IAPManager.instance.ShowPendingSkuDialog(productId, true);

			return;
		}

		// Stops the idle animation and any remaining purchase coroutine before the reward
		// sequence.
		StopAllCoroutines();
		Debug.Log("PiggyBankWindow.PurchaseComplete: granting coins");

		// Coin total and VIP points are read before PiggyBankPurchased, so the rewards granted are
		// the values from before the model is updated.
		double numPiggyBankCoins = _model.PiggyBankCoinTotal;
		float currentVipPointsForPurchase = _model.CurrentVipPointsForPurchase;

		_model.PiggyBankPurchased();

		IAPManager.instance.AddPurchasedSkuUnverified(product);

		Brain.instance._vipManagerModel.AddPointsNoMult(currentVipPointsForPurchase, TrackingEventSub2.purchase, ServerTimeManager.instance.GetServerTimeUtcNow());

		// Play sound.
		if (GameSettings.instance._isClassic)
		{
			// Classic mode loops the coin sound for 19 classic coin lengths, while other modes
			// play the prize sound once if it has a clip.
			SpewManager.instance.LoopCoinAudio(AudioPlayer.CLASSIC_COIN_SOUND_LENGTH * 19f);
		}
		else
		{
			FCSoundClip coinSound = AudioPlayer.instance._globalAudio.GetSoundForPrize(TreasurePrizeType.CoinVariableAmount);
			if (coinSound._audioClip != null)
			{
				AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio.GetSoundForPrize(TreasurePrizeType.CoinVariableAmount));
			}
		}

		// In classic mode the fourth argument is the coin total divided by 17; otherwise it is 0.
		Brain.instance._credits.AddCredits(numPiggyBankCoins, true, CreditBalanceModel.Giver.Other, GameSettings.instance._isClassic ? numPiggyBankCoins / 17d : 0d, false);

		// show feedback popup for coins gained.
		UiManager.instance.ShowIAPPostPurchase(numPiggyBankCoins, currentVipPointsForPurchase);

		_doingPurchase = false;

		DataPersister.instance.SaveToServer(true, true);

		// Set before Hide, so code reacting to the close sees that the coin store should not
		// follow.
		_cancelShowingCoinstore = true;

		Hide();
	}

	void PurchaseError(string errorMessage)
	{
		// Unity's overloaded equality makes this true for a destroyed window, whose callback may
		// still be registered.
		if (this == null)
		{
			return;
		}

		// Cleared before the visibility checks, so a failed purchase always releases the lock,
		// even when the window is closed.
		_doingPurchase = false;

		if (gameObject == null || !_shown || _inStateTransition)
		{
			return;
		}

		if (ConsoleLog.instance != null)
		{
			Debug.Log("PurchaseError");
			Debug.Log(errorMessage);
		}

		StopAllCoroutines();
	}

	void CheckForUnconsumedPurchases()
	{
		// Checks the tuning data's piggy bank SKUs in order. The first owed or unconsumed one
		// becomes _currentSku and reruns the purchase flow, so PurchaseSuccess can match it. The
		// loop then stops, so at most one SKU is handled per call.
		List<string> piggyBankSkus = TuningDataManager._data._piggyBankSkus;

		for (int i = 0, count = piggyBankSkus.Count; i < count; i++)
		{
			var sku = piggyBankSkus[i];

			if (IAPManager.instance.HasOwedSku(sku) || IAPManager.instance.HasUnconsumedSku(sku))
			{
				Debug.Log($"{nameof(PiggyBankWindow)}: found owed or unconsumed sku: " + sku);
				Brain.instance.ShowGenericInfoMessage("There was an error with your last purchase. We've given you your Piggy Bank coins.");
				_currentSku = sku;
				PurchaseToBreakPiggyBank();
				break;
			}
		}
	}

	protected override void BeforeClose()
	{
		IAPManager.instance.RemoveCallbacks(PurchaseSuccess, PurchaseError, CheckForUnconsumedPurchases);
	}

	/// <summary>
	/// Returns true to tell the base window that this window supplies its own pending-SKU message.
	/// </summary>
	public override bool HasCustomPendingSkuMessage()
	{
		return true;
	}
}
