/*
 * Drives one promo offer in the lobby. SetDataFromInfo copies a PromoInfo, then InitializePromo
 * clamps the show interval, builds a timer and registers with PromoManager once.
 * CreateFullScreenPromo instantiates the window unless the theme check fails, sends a view event
 * and can add an admin-only debug overlay. A purchase runs from StartSKUBundleIAP through
 * PurchaseIAPPackage to IAPManager, gated by _canPurchase. Creating a window or calling
 * ResetPurchaseState opens that gate, and starting a purchase closes it.
 */
using System;
using ZENLANIX;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = ZENLANIX.Debug;

public class Promo : MonoBehaviour
{
	[SerializeField]
	public GameObject _fullScreenPromoWindowPrefab;

	public GameObject _lobbyPromo;

	[HideInInspector]
	public GameObject _lobbyPromoCard;

	[HideInInspector]
	public GameObject _fullScreenPromoWindow;

	public PromoActionType[] _promoActions;

	public IAPPackageData[] _iapPackageDatas;

	public IAPScreen _iapScreen;

	public DownloadRequest _downloadRequest;

	/// <summary>
	/// Values copied from PromoInfo skip this inspector range, so InitializePromo raises anything
	/// below 5 to 5.
	/// </summary>
	[Range(5f, 1000f)]
	[Tooltip("Right now this is only used for auto full screen promos")]
	public int _minutesBetweenShows;

	public PromoInfo _info;

	public PromoTimer _timer;

	public IAPPackageData _createdPurchasePackage;

	protected bool _initialized;

	private bool _canPurchase;

	private string _purchasingSku;

	public string _refer;

	public string _validTheme = string.Empty;

	[Tooltip("Will be overwritten if loaded in externally")]
	[HideInInspector]
	public string _id = string.Empty;

	/// <summary>
	/// Starts at DateTime.MinValue, so the first ReadyToShow check passes the interval test. Only a
	/// successful auto popup advances it.
	/// </summary>
	public DateTime _lastShowTime = default(DateTime);

	/// <summary>
	/// Shared by every Promo instance. When set, the next StartSKUBundleIAP calls
	/// PurchaseWithoutConsume and clears the flag instead of taking the normal purchase path.
	/// </summary>
	internal static bool _unconsumedPurchase;

	public string _PurchasingSku
	{
		get
		{
			return _purchasingSku;
		}
	}

	public bool ReadyToShow
	{
		get
		{
			// Coin store promos never auto-show. With _minutesBetweenShows at 30 and a show 20
			// minutes ago, this is false until more than 30 minutes have passed.
			return !_info.IsCoinStorePromo() && _info.IsCurrentlyActivePromo() && (DateTime.UtcNow - _lastShowTime).TotalMinutes > (double)_minutesBetweenShows;
		}
	}

	public bool IsThemeUnlockPromo()
	{
		if (_promoActions != null && _promoActions.Length > 0)
		{
			for (int i = 0; i < _promoActions.Length; i++)
			{
				if (_promoActions[i] == PromoActionType.ThemeUnlock)
				{
					return true;
				}
			}
		}
		return false;
	}

	public void PotentiallyDeletePromo()
	{
		if (!_info.IsCurrentlyActivePromo())
		{
			DestroyPromo();
		}
	}

	public void DestroyPromo()
	{
		Debug.Log("Destroying promo!!! " + _id);
		PromoManager.instance.ProcessDeletedPromo(this);
	}

	/// <summary>
	/// Call this before InitializePromo, which reads _id and _info.
	/// </summary>
	public void SetDataFromInfo(PromoInfo info)
	{
		_id = info._id;
		_iapPackageDatas = info._iapPackageData;
		_info = info;
		_minutesBetweenShows = info._showTime;
	}

	/// <summary>
	/// Each call rebuilds the timer and fetches the end time again, but ProcessNewPromo runs only
	/// on the first call.
	/// </summary>
	public void InitializePromo(bool resetShowPromo = false)
	{
		if (_minutesBetweenShows < 5)
		{
			_minutesBetweenShows = 5;
		}
		_timer = new PromoTimer(_id, true);
		_timer._endTIme = PromoManager.instance.GetAndSetEndTimeForPromoId(_info);
		Debug.Log($"Initializing promo Id({_id}) Segment({_info._segmentName}) Url({_info._url})");
		if (!_initialized)
		{
			PromoManager.instance.ProcessNewPromo(this);
			_initialized = true;
		}
	}

	public bool TryShowFullScreenWindow(Action onClose = null)
	{
		// Short-circuit order means the popup is requested only when both gates pass, and the show
		// time advances only if UiManager accepts the popup.
		if (PromoManager.ShouldShowPromo() && ReadyToShow && UiManager.instance.ShowPromoPopup(this, onClose, "auto", null))
		{
			_lastShowTime = DateTime.UtcNow;
			return true;
		}
		return false;
	}

	public void CreateFullScreenPromo(string reference, Action<FullScreenWindow> onCompleteCb)
	{
		// Without a download request this returns without calling onCompleteCb.
		if (_downloadRequest == null)
		{
			return;
		}
		// Forced promos skip the theme check. Otherwise an invalid theme reports null to the
		// callback and creates no window.
		if (!PromoManager.instance.IsForcedPromo(_info) && !PromoManager.instance.CheckValidTheme(this))
		{
			onCompleteCb(null);
			return;
		}
		GameObject promoObject = UnityEngine.Object.Instantiate<GameObject>(_fullScreenPromoWindowPrefab);
		// Each new window re-enables purchasing, even after an earlier purchase turned it off.
		_canPurchase = true;
		promoObject.SetActive(true);
		_fullScreenPromoWindow = promoObject.gameObject;
		FullScreenPromo fullScreenPromo = promoObject.GetComponent<FullScreenPromo>();
		fullScreenPromo._promo = this;
		fullScreenPromo.AddOnCloseCallback(OnPromoWindowClosed);
		// Admin builds get a 50 by 50 translucent green button anchored top-left. It toggles a
		// text panel listing the promo id, trigger, asset bundle, required theme and every combo.
		if (DataPersister.IsAdmin)
		{
			GameObject debugButton = new GameObject("Show Debug Info Button");
			RectTransform buttonRT = debugButton.AddComponent<RectTransform>();
			buttonRT.anchorMin = Vector2.up;
			buttonRT.anchorMax = Vector2.up;
			buttonRT.pivot = Vector2.up;
			buttonRT.sizeDelta = new Vector2(50f, 50f);
			buttonRT.anchoredPosition = Vector2.zero;
			Image image = debugButton.AddComponent<Image>();
			Color color = Color.green;
			color.a = 0.5f;
			image.color = color;
			Button button = debugButton.AddComponent<Button>();
			GameObject debugInfo = new GameObject("Debug Info");
			RectTransform debugRT = debugInfo.AddComponent<RectTransform>();
			debugRT.SetParent(fullScreenPromo.transform, worldPositionStays: true);
			debugRT.anchorMin = Vector2.zero;
			debugRT.anchorMax = Vector2.one;
			debugRT.pivot = new Vector2(0.5f, 0.5f);
			debugRT.anchoredPosition = Vector2.zero;
			// With stretch anchors, a size delta of -100 insets the panel by 50 units on each
			// side.
			debugRT.sizeDelta = new Vector2(-100f, -100f);
			buttonRT.SetParent(fullScreenPromo.transform, worldPositionStays: false);
			TextMeshProUGUI debugText = debugInfo.AddComponent<TextMeshProUGUI>();
			debugText.enableWordWrapping = true;
			debugText.color = Color.red;
			debugText.fontStyle = FontStyles.Bold;
			debugText.outlineColor = Color.black;
			debugText.outlineWidth = 0.2f;
			debugText.fontSize = 30f;
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			stringBuilder.AppendLine("Promo ID: " + _info._id);
			stringBuilder.AppendLine("Promo Trigger: " + _info._triggerType);
			stringBuilder.AppendLine("AssetBundle: " + _info._url);
			// A theme of "-1" is treated like an empty one and is not listed.
			if (!string.IsNullOrEmpty(_validTheme) && _validTheme != "-1")
			{
				stringBuilder.AppendLine("Required ThemeID: " + _validTheme + "(" + UiManager.instance.IsThemeValidForGame(_validTheme) + ")");
			}
			for (int i = 0; i < _info._comboInfo.Length; i++)
			{
				stringBuilder.AppendLine("\nCombo " + i);
				stringBuilder.AppendLine(_info._comboInfo[i].ToString());
			}
			debugText.text = stringBuilder.ToString();
			debugInfo.SetActive(value: false);
			((UnityEvent)button.onClick).AddListener((UnityAction)delegate
			{
				// When the panel is shown, every other button's Image is tinted the same
				// translucent green. When it is hidden, they are set to Color.clear.
				bool flag = !debugInfo.activeSelf;
				debugInfo.SetActive(flag);
				Button[] componentsInChildren = fullScreenPromo.GetComponentsInChildren<Button>(includeInactive: true);
				foreach (Button button2 in componentsInChildren)
				{
					if ((UnityEngine.Object)((Component)button2).gameObject != (UnityEngine.Object)debugButton)
					{
						((Graphic)((Component)button2).GetComponent<Image>()).color = (flag ? color : Color.clear);
					}
				}
			});
		}
		// The view event is sent before the caller receives the window.
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.promo)
		{
			promo = _id,
			segment = _info._segmentName,
			interaction = "view",
			refer = _refer,
			val = 1.0
		}, true);
		onCompleteCb(fullScreenPromo);
	}

	private void OnPromoWindowClosed()
	{
		PromoManager.instance.OnPromoWindowClosed(this);
	}

	public void OpenFullScreenPromoWindow()
	{
	}

	public void CloseFullScreenPromoWindow()
	{
		// The window reference is cleared only when the prefab is still assigned.
		if (_fullScreenPromoWindowPrefab != null && _fullScreenPromoWindow != null)
		{
			_fullScreenPromoWindow.GetComponent<FullScreenPromo>().Hide();
			_fullScreenPromoWindow = null;
		}
	}

	public void StartSKUBundleIAP(int index = 0)
	{
		Debug.Log("Promo.StartSKUBundleIAP: " + index);
		// Blocks new purchases after one starts, until ResetPurchaseState runs or a new window is
		// created.
		if (!(_canPurchase && _info != null))
		{
			return;
		}
		PromoInfo.ComboInfo combo = _info.GetCombo(index);
		// Combos with no SKU or a coin amount of zero or less are ignored silently.
		if (combo == null || combo._sku == null || combo._coinAmount <= 0.0)
		{
			return;
		}
		if (_unconsumedPurchase)
		{
			IAPManager.instance.PurchaseWithoutConsume(GetIAPPackageData(combo).sku);
			Debug.Log("added sku as unconsumed: " + GetIAPPackageData(combo).sku);
			_unconsumedPurchase = false;
		}
		else
		{
			// GetTrackingEvent reads this index back through GetPurchasingCombo, so it must be set
			// before PurchaseIAPPackage runs.
			_info._purchasingCombo = index;
			_createdPurchasePackage = GetIAPPackageData(combo);
			PurchaseIAPPackage(_createdPurchasePackage);
		}
	}

	/// <summary>
	/// Each call builds a new package from the combo's coins, SKU and VIP points.
	/// </summary>
	public static IAPPackageData GetIAPPackageData(PromoInfo.ComboInfo combo)
	{
		return new IAPPackageData(combo._coinAmount, combo._sku, (float)combo._vipPoints);
	}

	public void ResetPurchaseState()
	{
		_canPurchase = true;
	}

	private void PurchaseIAPPackage(IAPPackageData packageToPurchase)
	{
		// The purchasing UI state lives on the window's FullScreenPromo, so the purchase is
		// refused without one.
		if (_fullScreenPromoWindow == null)
		{
			Debug.LogError("Promo.PurchaseIAPPackage: _fullScreenPromoWindow window is null! not purchasing.");
			return;
		}
		FullScreenPromo component = _fullScreenPromoWindow.GetComponent<FullScreenPromo>();
		if (component == null)
		{
			Debug.LogError("Promo.PurchaseIAPPackage: _fullScreenPromoWindow<FullScreenPromo> is null! not purchasing.");
			return;
		}
		if (component.IsPurchasing())
		{
			Debug.Log("ALREADY PURCHASING!");
			return;
		}
		// Set only after every check passes, so a refused attempt leaves purchasing enabled.
		_canPurchase = false;
		_purchasingSku = packageToPurchase.sku;
		component.SetUiToPurchasingState();
		// A zero VIP value from the combo falls back to IAPManager's per-SKU value.
		if (packageToPurchase.vipPoints == 0f)
		{
			packageToPurchase.vipPoints = IAPManager.instance.GetVipPointsForSku(Brain.instance, packageToPurchase.sku);
		}
		Debug.Log("Promo: PurchaseIAPPackage: " + packageToPurchase.sku);
		// Click event before the store call. secs is _lastShowTime minus now, so a show 90 seconds
		// earlier gives -90.
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.promo)
		{
			promo = _id,
			segment = _info._segmentName,
			refer = _refer,
			sku = packageToPurchase.baseSku,
			discount = packageToPurchase.percentDiscount,
			secs = (float)_lastShowTime.Subtract(DateTime.UtcNow).TotalSeconds,
			interaction = "click",
			val = 1.0
		}, true);
		// The purchase tracking event is built now and handed to IAPManager along with the
		// package.
		IAPManager.instance.Purchase(packageToPurchase, GetTrackingEvent(packageToPurchase));
	}

	public TrackingEvent GetTrackingEvent(IAPPackageData packageToPurchase)
	{
		PromoInfo.ComboInfo purchasingCombo = _info.GetPurchasingCombo();
		// Amounts are cast to ulong below, dropping any fraction: 1500.7 coins reports 1500.
		double coinAmount = purchasingCombo._coinAmount;
		return new TrackingEvent(TrackingEventCategory.purchase, TrackingEventType.promo)
		{
			promo = _id,
			segment = _info._segmentName,
			refer = _refer,
			interaction = "purchase",
			sku = packageToPurchase.baseSku,
			usd = packageToPurchase.dollarPrice,
			discount = packageToPurchase.percentDiscount,
			coin_source = (ulong)coinAmount,
			key_source = (ulong)purchasingCombo._keyAmount,
			exp_source = (ulong)purchasingCombo._expAmount,
			vip_exp_source = (ulong)packageToPurchase.vipPoints,
			secs = (float)_lastShowTime.Subtract(DateTime.UtcNow).TotalSeconds,
			val = 1.0,
			mmpName = "IAP"
		};
	}

	/// <summary>
	/// Logs a click, closes the window, then selects _validTheme in the lobby.
	/// </summary>
	public virtual void PlayMachine()
	{
		Debug.Log("Promo play button pressed! Playing machine " + _validTheme);
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.promo)
		{
			promo = _id,
			segment = _info._segmentName,
			interaction = "click",
			refer = _refer,
			val = 1.0
		}, true);
		CloseFullScreenPromoWindow();
		UILobby.instance.SelectTheme(_validTheme, true, 1f, true, false);
	}

	public override string ToString()
	{
		return string.Format("{0} {1}", _refer, _info);
	}
}
