/*
 * Builds and runs the coin store window. Awake takes the package list from an active coin store
 * promo or from IAPManager, sorts it by credits, spawns one animated package view per entry,
 * places the tags and fills the VIP panel. While the window is shown, purchase callbacks are
 * registered with IAPManager. A purchase runs DoPurchase and then PurchaseComplete or
 * PurchaseError, and _doingPurchase blocks new selections in between. On success the window grants
 * credits and VIP points, hides itself and opens the post-purchase window; owed or unconsumed
 * non-promo skus found after showing are replayed through the same purchase path once the window
 * has settled.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public class IAPScreen : FullScreenWindow {
	public IAPPackage[] _packages;
	public Transform _mostPopular;
	public IAPPackage _packagePrefab;
	/// <summary>
	/// Package the next DoPurchase buys; it must be set before any purchase, since DoPurchase and
	/// GetTrackingEvent read its fields without a null check.
	/// </summary>
	public IAPPackageData _selectedPackage;

	private bool _doingPurchase;
	public RectTransform _packageView;
	public RectTransform _background;
	public float _storeSaleWidth;

	public TextMeshProUGUI _errorText;
	public TextMeshProUGUI _appStoreText;

	public Image _vipBorder;
	public Image _vipCrown;
	public TextMeshProUGUI _vipLevelName;
	public RectTransform _vipProgresBar;
	public TextMeshProUGUI _vipPointsToNextLevel;
	public GameObject _vipImageObject;
	public GameObject _vipTextObject;

	public GameObject _spinner;
	/// <summary>
	/// World position the spinner is moved to, captured only by the IAPPackage overload of
	/// SelectPackage.
	/// </summary>
	private Vector3 _spinnerPosition;

	/// <summary>
	/// Count of buy-button scale tweens still running; PurchaseAfterShow waits until it is back to
	/// zero.
	/// </summary>
	private int _tweening;

	public GameObject _saleInfoParent;
	public TextMeshProUGUI _timerText;
	public GameObject _saleBanner;
	public GameObject _normalBanner;
	public TextMeshProUGUI _saleTypeText;
	public TextMeshProUGUI _salePercentText;
	public static bool _fromOutOfCoins;

	public static IAPScreen instance = null;
	public static string _refer;
	private Promo _promo;
	public float _tabletBackgroundScale = 1.0f;

	public override void Awake() {

		instance = this;

		base.Awake();

		if (_appStoreText != null) {
			string _googleIcon = "<sprite=0>";
			_appStoreText.text = _googleIcon+"Secure Transactions through the Google Play Store";
		}

		// The view array is sized from the manager's package count even when a promo supplies the
		// list, so the build loop below indexes packageList up to that count.
		int actualPackagesLength = IAPManager.instance.GetPackageDataSize();
		_packages = new IAPPackage[actualPackagesLength];

		// get the promo for the coin store (might be null)
		_promo = PromoManager.instance.GetCoinStorePromo();

		PromoInfo.SaleType _saleType = PromoInfo.SaleType.Default;
		// The 500-dollar single package is shown only to players who have purchased before and
		// when the tuning flag highDollarSku is on.
		bool _isLessonLearned = (DataPersister.instance._data.numPurchases > 0 && TuningDataManager._data.highDollarSku);

		List<IAPPackageData> packageList = new List<IAPPackageData>();

		if (_promo != null) {
			FC.Debug.Log("IAPScreen: using custom coin store: "+_promo._info._coinStoreName);

			// Promo packages get their USD price from IAPManager by sku, are marked noMultiplier,
			// and keep the sku as baseSku for tracking.
			packageList = _promo._info._iapPackageData.ToList();

			// add the sku prefix to the promo coin store
			for (int i = 0; i < packageList.Count; i++) {
				if (!string.IsNullOrEmpty(String.Empty) && !packageList[i].sku.Contains(String.Empty))
					packageList[i].sku = String.Empty + packageList[i].sku;
				
				// grab the usd price from the iap manager
				packageList[i].dollarPrice = IAPManager.instance.GetUsdPriceForSku(packageList[i].sku);
				packageList[i].noMultiplier = true;
				packageList[i].baseSku = packageList[i].sku;
			}

			_saleType = _promo._info._saleType;
			// Only discount and value-add sales widen the background and swap the normal banner
			// for the sale banner with its timer, type and percent.
			if (_saleType == PromoInfo.SaleType.DiscountSale || _saleType == PromoInfo.SaleType.ValueAddSale) {
				// set the correct sale width
				_background.sizeDelta = new Vector2(_storeSaleWidth, _background.sizeDelta.y);

				_saleInfoParent.SetActive(true);
				_saleBanner.SetActive(true);
				_normalBanner.SetActive(false);
				SetSaleTimerText();

				_saleTypeText.text = _saleType == PromoInfo.SaleType.DiscountSale ? "discount" : "bonus credits";
				// The "#0%" format multiplies by 100, so a _salePercent of 0.25 shows as "25%".
				_salePercentText.text = _promo._info._salePercent.ToString("#0%");
			}

		}
		else {
			// get the packages that we want to display
			for (int i = 0; i < actualPackagesLength+1; i++) {

				IAPPackageData package = IAPManager.instance.GetPackageDataByIndex(i);

				// hide the 500 dollar single package
				if (!_isLessonLearned && package.packageType == (int)PackageType.Dollars500)
					continue;

				packageList.Add(package);
			}
		}
		// order by size
		bool seenHotTag = false;
		bool seenBestValueTag = false;

		// Sorts in descending order of baseCreditAmount, so packageList[0] is the largest package.
		packageList.Sort(SortPackagesFromHighToLow);

		// When the lesson-learned flag is on, the slot holding the 100-dollar package is given
		// packageList[0] instead, the highest-credit package after sorting.
		for (int i = 0; i < actualPackagesLength; ++i) {
			IAPPackage package = Instantiate(_packagePrefab);

			// grab the package
			IAPPackageData packageData = packageList[i];

			// check for the $500 single lesson learned
			if(_isLessonLearned && packageData.packageType == (int)PackageType.Dollars100) {
				// we are overwriting the 100 with the 500 package
				packageData = packageList[0];

				_isLessonLearned = true;
			}

			// Views are stored in reverse, so _packages runs from smallest to largest: with 5
			// packages, i = 0 (largest) lands in _packages[4].
			int flippedIndex = actualPackagesLength - 1 - i;
			_packages[flippedIndex] = package;

			package._t.SetParent(_packageView.transform, false);

			if (GameSettings.instance._isLights || !GameSettings.instance._isClassic) {
				var root = package._animationRoot;
				if (root != null) {
					var final = root.localPosition;
					root.localPosition = new Vector3(-1000f, 0f, 0f);
					// Each view slides in from x = -1000 after a staggered delay: flippedIndex 2
					// starts at 0.3s, and its buy button starts its elastic scale at 0.3 + 0.5 -
					// 0.1 = 0.7s.
					var delay = (flippedIndex) * 0.1f + 0.1f;
					var duration = 0.5f;
					DOTween.To(
						() => root.localPosition,
						x => root.localPosition = x,
						final, duration).SetDelay(delay);


					if (package._buyButton != null) {
						package._buyButton.localScale = new Vector3(0.7f, 0.7f, 1f);
						_tweening++;
						DOTween.To(() => package._buyButton.localScale, x => package._buyButton.localScale = x, Vector3.one, 0.7f)
							.SetEase(Ease.OutElastic).SetDelay(delay + duration - 0.1f).OnComplete(() => { _tweening--; });
					}
				}
			}

			package.SetPackageData(packageData, flippedIndex, _saleType);
			// A tag set in the package data marks the tag as placed, so the fallback below is
			// skipped.
			if (packageData.hotTag) {
				package.ToggleHotTag(true);
				seenHotTag = true;
			}

			if (packageData.bestValueTag)
			{
				package.ToggleBestBuyTag(true);
				seenBestValueTag = true;
			}
		}

		// Fallbacks: the largest package (last index) gets best value, and the middle index gets
		// hot, e.g. Length 5 gives _packages[2].
		int actualPackagesLi = _packages.Length;

		// turn on the best value tag for the biggest package
		if (!seenBestValueTag)
			_packages[actualPackagesLi - 1].ToggleBestBuyTag(true);

		// turn on the hot tag for the middle buy
		if (!seenHotTag)
			_packages[actualPackagesLi / 2].ToggleHotTag(true);

		VipManagerView vvipManagerView = VipManagerView.instance;
		VipManagerModel vipManagerModel = Brain.instance._vipManagerModel;

		// The VIP panel is filled only when both the VIP view and the model exist.
		if (vvipManagerView != null && vipManagerModel != null) {
			int vipLevel = vipManagerModel.GetCurrentLevel();
			_vipCrown.sprite = vvipManagerView.GetBigSpriteForVipLevel(vipLevel);
			_vipLevelName.text = vipManagerModel.GetNameForVipLevel(vipLevel);

			if (_vipBorder != null) {
				if (GameSettings.instance._isLights || !GameSettings.instance._isClassic) {
					_vipBorder.color = vvipManagerView.GetColorForLevel(vipLevel);
				} else {
					_vipLevelName.text = string.Format("<#{0}DC>{1}</color>", vvipManagerView.GetTextColorHexForLevel(vipLevel), _vipLevelName.text.ToUpper());
					_vipBorder.sprite = vvipManagerView.GetBorderSprite(vipLevel);
				}
			}

			bool isMaxLevel = vipLevel == vipManagerModel.GetMaxLevel();

			if (_vipProgresBar != null) {
				float barMaxWidth = _vipProgresBar.sizeDelta.x;

				if (isMaxLevel) {
					_vipProgresBar.sizeDelta = new Vector2(barMaxWidth, _vipProgresBar.sizeDelta.y);
				} else {
					// Progress is the current level's points over the points needed, e.g. 250 /
					// 1000 = 0.25, which is passed to the view along with the bar's full width; at
					// max level the bar keeps its full width.
					float percentProgress = (float)vipManagerModel.GetCurrentPointsForLevel() / (float)vipManagerModel.GetPointsForNextLevel();
					float newWidth = vvipManagerView.GetVIPProgressBarWidth(barMaxWidth, percentProgress);
					_vipProgresBar.sizeDelta = new Vector2(newWidth, _vipProgresBar.sizeDelta.y);
				}
			}


			if (_vipPointsToNextLevel != null) {
				if (isMaxLevel) {
					_vipPointsToNextLevel.text = "MAX LEVEL";
				} else {
					// With 1000 needed and 250 held this reads "750 to next VIP level"; N0 adds
					// thousands separators.
					_vipPointsToNextLevel.text = (vipManagerModel.GetPointsForNextLevel() - vipManagerModel.GetCurrentPointsForLevel()).ToString("N0")+" to next VIP level";
				}
			}

			if (GameSettings.instance._isSlotsVacation)
			{
				if (_vipTextObject != null) {
					_vipTextObject.SetActive(true);
				}
				if (_vipImageObject != null) {
					_vipImageObject.SetActive(false);
				}
			}
		}

		// Outside Lights mode, closing the store may open the collect chest window.
		if (!GameSettings.instance._isLights)
			AddOnCloseCallback(ShowCollectChestWindow);

		_tabletSizeAdjustment = _tabletBackgroundScale;
	}

	/// <summary>
	/// Descending comparator on baseCreditAmount; ties return 0, and List.Sort is not stable, so
	/// equal packages may come out in any order.
	/// </summary>
	public static int SortPackagesFromHighToLow(IAPPackageData a, IAPPackageData b) {
		if (a.baseCreditAmount > b.baseCreditAmount) {
			return -1;
		}
		else if (a.baseCreditAmount < b.baseCreditAmount) {
			return 1;
		}
		return 0;
	}

	public override void Start() {
		base.Start();
		DoneLoading();
	}


	/// <summary>
	/// Unregisters the same three callbacks BeforeShow adds, so a closed window no longer receives
	/// store results.
	/// </summary>
	protected override void BeforeClose ()
	{
		IAPManager.instance.RemoveCallbacks(PurchaseComplete,
											PurchaseError,
											RefreshPurchaseDataCallback);
	}

	/// <summary>
	/// Ignored while a purchase is running, so the selection cannot change under an active
	/// purchase.
	/// </summary>
	public void SelectPackage(IAPPackage package) {
		if (_doingPurchase) {
			return;
		}

		if (package._spinnerPosition != null) {
			_spinnerPosition = package._spinnerPosition.position;
		}

		_selectedPackage = package._data;
	}

	/// <summary>
	/// This overload leaves _spinnerPosition unchanged, so the spinner appears wherever it was last
	/// placed.
	/// </summary>
	public void SelectPackage(IAPPackageData package) {
		if (_doingPurchase) {
			return;
		}

		_selectedPackage = package;
	}

	public void SelectPackageAndPurchase(IAPPackage package) {

		SelectPackage(package);

		DoPurchase();
	}

	public void SelectPackageAndPurchase(IAPPackageData package) {

		SelectPackage(package);

		DoPurchase();
	}

	void BuyButtonOnClick() {
		DoPurchase();
	}

	public virtual void VIPButtonOnClick() {
		_transitionOut = TransitionType.flip;
		Hide();
		UiManager.instance.ShowVIPMainWindow(null, TransitionType.flip);
	}

	void WatchVideosOnClick() {
		ClearError();
	}

	void CompleteOffersOnClick() {
		ClearError();
	}

	/// <summary>
	/// Purchase results and purchase-data refreshes reach this window only between this call and
	/// BeforeClose.
	/// </summary>
	protected override void BeforeShow()
	{
		IAPManager.instance.AddCallbacks(PurchaseComplete,
										 PurchaseError,
										 RefreshPurchaseDataCallback);
	}

	/// <summary>
	/// Resets the purchase flag on every show. After 60 seconds of real time the manager refreshes
	/// purchase data first; earlier, the owed-sku check runs at once on current data.
	/// </summary>
	protected override void AfterShow() {
		base.AfterShow();

		_doingPurchase = false;

		Tracking.CompleteObjective(TrackingObjective.SawScreenCoins);

		// start with an iap check, if it's been a while, it could have just cleared the owned items queue
		if (Time.realtimeSinceStartup >= 60)
			IAPManager.instance.RefreshPurchaseData();
		else
			RefreshPurchaseDataCallback();

		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.coin_store) {
			promo = (_promo == null) ? string.Empty : _promo._id,
			store = (_promo == null) ? "default" : _promo._info._coinStoreName,
			segment = (_promo == null) ? string.Empty : _promo._info._segmentName,
			interaction = "view",
			val = 1,
			refer = _refer
		}, true);
	}

	/// <summary>
	/// Recovers at most one package per call: the first non-promo package whose sku is owed or
	/// unconsumed starts PurchaseAfterShow, and the loop returns.
	/// </summary>
	void RefreshPurchaseDataCallback() {
		//refresh data bits
		foreach (var package in _packages) {
			string sku = package._data.sku;
			//Check if any package is owed
			bool owed = IAPManager.instance.HasOwedSku(sku);
			if (owed || IAPManager.instance.HasUnconsumedSku(sku)) {
				if (!PromoManager.instance.IsPromoSku(sku)) {
					StartCoroutine(PurchaseAfterShow(package));
					return;
				}
			}
		}
	}

	/// <summary>
	/// Waits until no transition is running, all button tweens have finished and the window is
	/// shown, then tells the player and runs the package through the normal purchase path.
	/// </summary>
	System.Collections.IEnumerator PurchaseAfterShow(IAPPackage package) {
		while (_inStateTransition || _tweening > 0 || !_shown) {
			yield return null;
		}

		FC.Debug.Log("IAPScreen: found owed or unconsumed sku: "+package._data.sku);

		Brain.instance.ShowGenericInfoMessage("There was an error with your last purchase. We've given you your coins.", null, "OK", "DeluxeWin 5-Reel Slots", false);

		SelectPackageAndPurchase(package);
	}

	/// <summary>
	/// Linear search over the displayed views; returns null when no view has that sku.
	/// </summary>
	public IAPPackageData GetPackageForSku(string sku) {
		foreach (IAPPackage package in _packages) {
			if (package._data.sku == sku)
				return package._data;
		}
		return null;
	}

	void Update() {

		// Redraws the countdown every frame for any non-default promo sale type.
		if (_promo != null && _promo._info._saleType != PromoInfo.SaleType.Default) {
			SetSaleTimerText();
		}

	}

	void SetSaleTimerText() {

		// Hours come from TotalHours, so they can pass 24: 1 day, 2 h, 5 m and 9 s shows as
		// "26:05:09".
		TimeSpan span = _promo._info._endDateUTC - ServerTimeManager.instance.GetServerTimeUtcNow();
		_timerText.text = string.Format("{0}:{1}:{2}", ((int)span.TotalHours).ToString("00"), (span.Minutes.ToString("00")), span.Seconds.ToString("00"));
	}

	/// <summary>
	/// The flag is set first so that every select and purchase entry point ignores further input
	/// until a result arrives.
	/// </summary>
	void SetUiToPurchasingState() {
		// display spinner, disable ui
		_doingPurchase = true;

		ShowSpinner(true);
		SetButtonStatus(false);

		ClearError();
	}


	/// <summary>
	/// Sends a "click" tracking event, then hands the purchase to IAPManager with a separate
	/// "purchase" event built by GetTrackingEvent.
	/// </summary>
	void DoPurchase() {
		if (_doingPurchase) {
			return;
		}

		SetUiToPurchasingState();

		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.coin_store) {
			interaction= "click",
			promo = (_promo == null) ? string.Empty : _promo._id,
			store = (_promo == null) ? "default" : _promo._info._coinStoreName,
			segment = (_promo == null) ? string.Empty : _promo._info._segmentName,
			val = 1,
			sku = _selectedPackage.baseSku,
			discount = _selectedPackage.percentDiscount,
			refer = _refer,
			secs = Time.time - _windowOpenTime
		}, true);

		IAPManager.instance.Purchase(_selectedPackage, GetTrackingEvent());
	}

	TrackingEvent GetTrackingEvent() {

		TrackingEvent trackingEvent = new TrackingEvent(TrackingEventCategory.purchase, TrackingEventType.coin_store)
		{
			store = (_promo == null) ? "default" : _promo._info._coinStoreName,
			promo = (_promo == null) ? string.Empty : _promo._id,
			segment = (_promo == null) ? string.Empty : _promo._info._segmentName,
			interaction = "purchase",
			sku = _selectedPackage.baseSku,
			usd = _selectedPackage.dollarPrice,
			discount = _selectedPackage.percentDiscount,
			vip_exp_source = (ulong)_selectedPackage.GetFinalVIPPointsAmount(),
			secs = Time.time - _windowOpenTime,
			refer = _refer,
			mmpName = "IAP"
		};

		return trackingEvent;
	}

	/// <summary>
	/// The flag is cleared before the visibility check, so a later purchase can start even if this
	/// error arrives while the window is hidden.
	/// </summary>
	void PurchaseError(string msg) {

		// because of a crash hack fix
		if(this == null)
			return;

		_doingPurchase = false;

		if (gameObject == null || !_shown || _inStateTransition) {
			return;
		}

		if (ConsoleLog.instance != null) {
			FC.Debug.Log("PurchaseError");

			FC.Debug.Log(msg);
		}

		// Stops a pending PurchaseAfterShow before the spinner is hidden and the buttons are
		// re-enabled.
		StopAllCoroutines();

		// hide spinner, enable ui
		ShowSpinner(false);

		if (_errorText != null) {
			_errorText.text = msg;
		}

		SetButtonStatus(true);
	}

	void PurchaseComplete(IAPManager.GenericStoreProduct product) {
		string returnedSku = product.productId;

		// Results for another sku, or results arriving when no purchase is running, are ignored.
		if (_selectedPackage == null || returnedSku != _selectedPackage.sku) {
			return;
		}

		if (!_doingPurchase) {
			return;
		}

		// If the window is closed or mid-transition, the success is reported as a user error and
		// handed to the pending sku dialog instead of being credited here.
		if (!_shown || _inStateTransition) {
			string error = "IAPScreen: purchase success but our window is closed.";

			RemoteSaves.instance.UploadUserError("IAP", error);
			_doingPurchase = false;
			IAPManager.instance.ShowPendingSkuDialog(returnedSku, true);
			return;
		}

		StopAllCoroutines();

		// hide spinner, enable ui
		ShowSpinner(false);

		IAPPackageData packageData = GetPackageForSku(returnedSku);

		// A sku with no displayed package goes through PurchaseError, which clears the flag and
		// shows the message.
		if (packageData == null) {
			string error = "IAPScreen: purchase complete but we cant find a package for this sku. "+returnedSku;
			FC.Debug.Log(error);
			PurchaseError(error);
			return;
		}

		FC.Debug.Log("IAPScreen.PurchaseComplete: Adding unverified sku and giving credits: "+returnedSku);

		// The sku is recorded as unverified before credits are given.
		IAPManager.instance.AddPurchasedSkuUnverified(product);

		PurchaseResult purchaseResult = GiveCreditsForPurchase(packageData);

		// clear the flag, so we can re-show this window later
		_doingPurchase = false;

		Hide();
		UiManager.instance.ShowIAPPostPurchase(purchaseResult);
	}

	/// <summary>
	/// Adds the package's final coin amount, which depends on the VIP model, and its VIP points
	/// without multiplier, and returns both with the package for the post-purchase window.
	/// </summary>
	private PurchaseResult GiveCreditsForPurchase(IAPPackageData package) {
		PurchaseResult purchaseResult = new PurchaseResult();

		SpewManager.instance.LoopCoinAudio(AudioPlayer.CLASSIC_COIN_SOUND_LENGTH*19);

		double creditsAmount = package.FinalCoinAmount (Brain.instance._vipManagerModel);
		// In classic mode the last argument is creditsAmount / 17, e.g. 170,000 credits pass
		// 10,000; otherwise it is 0.
		Brain.instance._credits.AddCredits (creditsAmount, true, CreditBalanceModel.Giver.Other, GameSettings.instance._isClassic ? creditsAmount / 17 : 0);

		if (RegularWinMessages.instance != null)
		{
			RegularWinMessages.instance.ShowWinAmount(creditsAmount, 1.6f, 1f);
		}

		VipManagerModel.AddPointsResult points = Brain.instance._vipManagerModel.AddPointsNoMult (package.GetFinalVIPPointsAmount(), TrackingEventSub2.purchase, ServerTimeManager.instance.GetServerTimeUtcNow(), trackIndividually: true);
		purchaseResult._vipPoints = points;
		purchaseResult._coinsAmount = creditsAmount;
		purchaseResult._package = package;

		return purchaseResult;
	}

	/// <summary>
	/// Returns true while a state transition or a purchase is in progress, otherwise false.
	/// </summary>
	protected override bool Advance() {

		if (_inStateTransition)
			return true;

		if (_doingPurchase) {
			return true;
		}

		return false;
	}


	/// <summary>
	/// Applies the current spinner style, moves the spinner to the stored position, then shows or
	/// hides it.
	/// </summary>
	void ShowSpinner(bool status) {
		if (_spinner != null) {
			var spinner = _spinner.GetComponent<Spinner>();
			if (spinner != null) {
				spinner.SetStyle(GameSettings.instance._spinnerStyle);
			}

			_spinner.transform.position = _spinnerPosition;
			_spinner.gameObject.SetActive(status);
		}
	}


	void ShowCollectChestWindow() {
		// Runs only when a loaded machine reports out of coins, the chest timer has expired or the
		// daily gift is ready, and the piggy bank flag has not been set.
		if (SlotMachine.instance._loaded && SlotMachine.instance.CheckForOutOfCoins(false, false)) {
			// only show the charge window if the collect chest is gone
			if (!Bonus.instance._BonusChestTimerStillHasTimeLeft || DailyGiftController.instance._IsGiftReady) {
				if(!PiggyBankWindow._triedShowingPiggyBankBeforeIapScreen)
					UiManager.instance.ShowCollectChestWindow();
			}
		}
	}

	/// <summary>
	/// Static so callers can clear the message without a reference; it does nothing when no window
	/// instance or error text exists.
	/// </summary>
	internal static void ClearError() {
		if (instance != null && instance._errorText != null) {
			instance._errorText.text = string.Empty;
		}
	}
}
