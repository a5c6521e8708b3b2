/*
 * Runs a full-screen promo window through an in-app purchase and grants its rewards. BeforeShow
 * registers the purchase, error and refresh callbacks with IAPManager, and BeforeClose removes
 * them. AfterShow asks IAPManager to refresh purchase data, so RefreshPurchaseDataCallback can
 * find an owed or unconsumed combo SKU and replay it once the window is shown.
 * SetUiToPurchasingState sets _doingPurchase, which PurchaseComplete needs before granting
 * anything; PurchaseComplete and PurchaseError clear it. The static GiveCreditsForPurchase adds
 * coins, keys, experience and VIP points and returns the summary for the post-purchase screen.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine.Events;

[RequireComponent (typeof(UnityEngine.UI.GraphicRaycaster))]
[RequireComponent (typeof(Canvas))]
[RequireComponent (typeof(uGUICanvasAutoScaler))]
public class FullScreenPromo : FullScreenWindow
{
	public Promo _promo;
	public Canvas _canvas;

	bool _doingPurchase = false;
	GameObject _spinner;

	public UnityEvent _onClose;

	public override void Awake ()
	{
		_canvas = GetComponent<Canvas>();
		base.Awake();
	}

	public override void Start ()
	{
		Initialize();
		FC.Debug.Log("Promo: showing promo " + _promo._info._id + ", " + _promo._info._segmentName);
		base.Start ();
		DoneLoading();

		if (_canvas != null)
		{
			_canvas.worldCamera = CameraLocator.instance._ui;
		}
	}

	public override void OnDestroy()
	{
		// Releases the promo's asset bundle and then clears the reference, so a later destroy call
		// does not release it again.
		if(_promo != null && _promo._downloadRequest != null)
		{
			_promo._downloadRequest.DoneWithAssetBundle(DownloadRequestSource.PromoShow, true);
			_promo._downloadRequest = null;
		}
	}

	public void Initialize()
	{
		transform.localScale = Vector3.one;
		// Centers the window in screen pixels. For example, a 1920x1080 screen gives (960, 540,
		// 0); integer division drops the half pixel on odd sizes.
		transform.localPosition = new Vector3(Screen.width/2, Screen.height/2, 0);
	}

	protected override void AfterShow ()
	{
		base.AfterShow ();
		// The refresh result comes back through RefreshPurchaseDataCallback, which was registered
		// in BeforeShow.
		IAPManager.instance.RefreshPurchaseData(null, true); //to check owned skus
	}

	protected override void BeforeShow ()
	{
		// This must pair with RemoveCallbacks in BeforeClose, so a closed promo stops receiving
		// store events.
		IAPManager.instance.AddCallbacks(PurchaseComplete, PurchaseError, RefreshPurchaseDataCallback);
	}

	protected override void BeforeClose()
	{
		IAPManager.instance.RemoveCallbacks(PurchaseComplete, PurchaseError, RefreshPurchaseDataCallback);
		DestroySpinner();

		if (_onClose != null)
			_onClose.Invoke();
	}

	/// <summary>
	/// Opens the coin store from promo.
	/// </summary>
	public void OpenCoinStoreFromPromo()
	{
		UiManager.instance.ShowIAPScreen(null, false, true);
	}
		
	void PurchaseComplete(IAPManager.GenericStoreProduct product)
	{
		string sku = product.productId;

		// A completed purchase that this window did not start through SetUiToPurchasingState only
		// hides the spinner.
		if (!_doingPurchase)
		{
			HideSpinner();
			return;
		}

		// An empty SKU, or one that differs from _PurchasingSku, goes through PurchaseError, which
		// restores the buttons and the promo's purchase state.
		if (sku.IsEmpty() || sku != _promo._PurchasingSku)
		{
			string skuMismatch = string.Format("FullScreenPromo: purchased sku ({0}) doesn't match what we expected ({1}).",sku, _promo._PurchasingSku);
			FC.Debug.LogWarning(skuMismatch);
			PurchaseError(skuMismatch);
			_doingPurchase = false;
			HideSpinner();
			return;
		}

		// If the window is closed or mid-transition, nothing is granted here. The purchase is
		// reported and handed to IAPManager's pending-SKU dialog instead.
		if (!_shown || _inStateTransition)
		{
			//sometimes the user can close the promo while puchasing
			string logString = "FullScreenPromo: purchase success but our window is closed.";
			RemoteSaves.instance.UploadUserError ("IAP", logString, true);
			_doingPurchase = false;
			IAPManager.instance.ShowPendingSkuDialog(sku, true, false);
			HideSpinner();
			return;
		}

		//stop RefreshPurchaseDataCallback from trying to finish things before us
		StopAllCoroutines();

		// Without a created package the purchase is reported as an error and no credits or
		// unverified SKU are recorded.
		IAPPackageData iapPackageData = _promo._createdPurchasePackage;
		if (iapPackageData == null)
		{
			string err = "FullScreenPromo: purchase complete but we cant find a package for this sku. " + sku;
			FC.Debug.LogWarning (err);
			PurchaseError(err);
			HideSpinner();
			return;
		}

		FC.Debug.LogFormat("FullScreenPromo.PurchaseComplete: Adding unverified sku ({0}) and giving credits. orderId={1}", sku, product.orderId);
		//save the skus in case the credits dont actually get to the client
		IAPManager.instance.AddPurchasedSkuUnverified(product);

		// No combo override is passed, so keys and experience come from the promo's purchasing
		// combo.
		var purchaseResult = GiveCreditsForPurchase(iapPackageData, _promo);
		_doingPurchase = false;

		//gets set to true when the player opened the coin store while the promo was active and the purchase compelted
		if (UiManager.instance._tryingToShowCoinStore)
		{
			// Tells PromoManager to cancel the coin-store show the player requested during the
			// purchase, before the post-purchase screen opens.
			PromoManager._cancelShowingCoinStore = true;
		}

		UiManager.instance.ShowIAPPostPurchase(purchaseResult);

		HideSpinner();
		Hide();
	}

	void PurchaseError(string msg)
	{
		// Unity's overloaded == is true once the object is destroyed, so store callbacks that
		// arrive after destruction leave before touching fields.
		if(this == null)
			return;

		_doingPurchase = false;

		// _doingPurchase is already cleared at this point, so even when the window is gone a later
		// PurchaseComplete is ignored.
		if(gameObject == null || !_shown || _inStateTransition)
		{
			return;
		}

		if (ConsoleLog.instance != null)
		{
			FC.Debug.Log("Promo.PurchaseError: " + msg);
		}

		SetButtonStatus(true);

		if (_promo != null)
			_promo.ResetPurchaseState();
		HideSpinner();
	}

	void RefreshPurchaseDataCallback()
	{
		if (_promo._info == null || _promo._info._comboInfo == null)
			return;

		// Only the first combo in array order whose SKU is owed or unconsumed is replayed, because
		// the loop breaks after starting one coroutine.
		for (int i = 0; i < _promo._info._comboInfo.Length; i++)
		{
			var combo = _promo._info._comboInfo[i];
			var sku = combo._sku;
			if (IAPManager.instance.HasOwedSku(sku) || IAPManager.instance.HasUnconsumedSku(sku))
			{
				StartCoroutine(PurchaseAfterShow(sku, i));
				break;
			}
		}
	}

	IEnumerator PurchaseAfterShow(string sku, int index)
	{
		// Waits frame by frame until the window is shown and idle. It then informs the player and
		// restarts the bundle purchase for that combo index.
		while (_inStateTransition || !_shown)
		{
			yield return null;
		}
		FC.Debug.Log("Promo: found owed or unconsumed sku: " + sku);
		Brain.instance.ShowGenericInfoMessage("There was an error with your last purchase. We've given you your coins.", null, "OK", "DeluxeWin 5-Reel Slots", false);
		_promo.StartSKUBundleIAP(index);
	}

	public IAPPackageData GetPackageForSku(string sku)
	{
		// A linear search that returns the first package whose sku matches. It returns null for a
		// null array, an empty array or no match.
		if (_promo._iapPackageDatas == null || _promo._iapPackageDatas.Length <= 0)
			return null;

		foreach (var package in _promo._iapPackageDatas)
		{
			if (package.sku == sku)
				return package;
		}
		return null;
	}

	protected override bool Advance ()
	{
		if (_inStateTransition || _doingPurchase)
		{
			return true;
		}
		return false;
	}

	//Give out the gift for this promo
	//Index specifies which gift is being given if we have multiple offers on
	//a single Promo
	public void GiveComboGift( int index = 0 )
	{
		var combo = _promo._info.GetCombo( index );
		if ( combo != null )
		{
			combo.ClaimGift();

			//give out owned prizes
			var iapPackageData = Promo.GetIAPPackageData(combo);
			// The combo is passed as the override, so its keys and experience are used. This call
			// also triggers its actions and HandlePurchased.
			GiveCreditsForPurchase(iapPackageData, _promo, combo);
		}
	}

	/// <summary>
	/// Finalize the promo and call any needed tracking info
	/// This should be called AFTER you give the gift or once we verify we gave 
	/// out the needed goods.
	/// </summary>
	/// <param name="index">Index.</param>
	public void FinalizePromo( int index = 0 )
	{
		//Trigger any actions assocaited with this combo
		PromoInfo.ComboInfo combo = _promo._info.GetCombo( index );
		if ( combo != null )
		{
			combo.TriggerActions();
		}

		//Make sure we trigger the show tracking
		_promo._info.HandlePurchased();
	}

	public void HideAndShowCoinStore()
	{
		// Queued so the coin store opens only when this window's close callbacks run.
		AddOnCloseCallback(delegate 
			{
				UiManager.instance.AddCreditsButton(null,false);
			});
		Hide ();
	}

	public static PurchaseResult GiveCreditsForPurchase(IAPPackageData package, Promo promo = null, PromoInfo.ComboInfo overrideCombo = null)
	{
		// Classic mode loops the coin sound for 19 sound lengths instead of playing the prize
		// sound.
		if(GameSettings.instance._isClassic)
		{
			SpewManager.instance.LoopCoinAudio(AudioPlayer.CLASSIC_COIN_SOUND_LENGTH*19);
		}
		else
		{
			//Classic plays it's own coin sounds
			AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio.GetSoundForPrize(TreasurePrizeType.CoinVariableAmount));
		}
		
		double coins = package.FinalCoinAmount(Brain.instance._vipManagerModel);
		// In classic mode the fifth argument is coins / 17; for example, 170000 coins passes
		// 10000. Otherwise it passes 0.
		Brain.instance._credits.AddCredits(coins, true, CreditBalanceModel.Giver.Other,
			GameSettings.instance._isClassic ? coins / 17d : 0, false);

		// The combo is the override when given, otherwise the promo's purchasing combo, otherwise
		// none. With no combo, keys, experience and actions are skipped.
		PromoInfo.ComboInfo combo = overrideCombo ?? (promo != null ? promo._info.GetPurchasingCombo() : null);
		if (combo != null)
		{
			if (combo._keyAmount > 0)
				Brain.instance._keyManager.AddKeys(combo._keyAmount, true);

			if (combo._expAmount > 0)
				Brain.instance._xp.AddExperienceRaw(combo._expAmount, true);

			combo.TriggerActions();
		}

		if (promo != null)
		{
			promo._info.HandlePurchased();
		}

		if (RegularWinMessages.instance != null)
		{
			RegularWinMessages.instance.ShowWinAmount(coins);
		}

		// VIP points are added without a multiplier at the server's UTC time, and the returned
		// result is stored in the PurchaseResult.
		var vipAddResult = Brain.instance._vipManagerModel.AddPointsNoMult(package.GetFinalVIPPointsAmount(), TrackingEventSub2.purchase,
			ServerTimeManager.instance.GetServerTimeUtcNow(false), true);

		return new PurchaseResult() {
			_vipPoints = vipAddResult,
			_coinsAmount = coins,
			_package = package
		};
	}

	/// <summary>
	/// Whether a purchase is in progress.
	/// </summary>
	/// <returns><c>true</c>, if a purchase is in progress or this window is gone, <c>false</c> otherwise.</returns>
	public bool IsPurchasing()
	{
		if (this == null || gameObject == null || transform == null)
		{
			FC.Debug.LogError ("FullScreenPromo.IsPurchasing: we are null? returning true to stop the purchase.");
			return true;
		}

		return _doingPurchase;
	}


	/// <summary>
	/// Call this before the store purchase starts so PurchaseComplete accepts the result. The
	/// spinner and disabled buttons stay until PurchaseComplete or PurchaseError.
	/// </summary>
	public void SetUiToPurchasingState()
	{
		_doingPurchase = true;
		ShowSpinner();
		SetButtonStatus(false);
	}
	
	void CreateSpinner()
	{
		if (UiManager.instance._spinnerPrefab == null)
		{
			return;
		}
		
		// The spinner is parented to this window and placed over the selected button, moved 1 unit
		// toward -z. When the button sits under a DynamicPromoText with a price label, it goes
		// exactly on that label instead.
		_spinner = Instantiate(UiManager.instance._spinnerPrefab) as GameObject;

		if (_spinner != null)
		{
			var spinner = _spinner.GetComponent<Spinner>();
			if (spinner != null)
			{
				spinner.SetStyle(GameSettings.instance._spinnerStyle);
			}
			_spinner.transform.SetParent(transform, false);
			_spinner.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);

			GameObject curButton = EventSystem.current.currentSelectedGameObject;

			if (curButton != null)
			{
				Vector3 spinnerPos = curButton.transform.position + new Vector3(0, 0, -1);

				var dynamicButton = curButton.GetComponentInParent<DynamicPromoText>();
				if (dynamicButton != null && dynamicButton._price != null)
				{
					spinnerPos = dynamicButton._price.transform.position;
				}

				_spinner.transform.position = spinnerPos;
			}
		}
	}

	void ShowSpinner()
	{
		// The spinner is created on first show and reused after that. HideSpinner only deactivates
		// it, and BeforeClose destroys it.
		if (_spinner == null)
		{
			CreateSpinner();
		}
		
		if (_spinner != null)
		{
			_spinner.SetActive(true);
		}
	}
	
	void HideSpinner()
	{
		if (_spinner != null)
		{
			_spinner.SetActive(false);
		}
	}
	
	void DestroySpinner()
	{
		Destroy(_spinner);
	}
}
