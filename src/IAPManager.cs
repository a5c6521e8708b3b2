/*
 * Drives Google Play in-app billing through the Prime31 GoogleIAB plugin: it starts the store,
 * queries inventory for the skus the game tracks, buys and consumes products, and reports each
 * outcome to registered callbacks. One _iapStoreState value allows a single store operation at a
 * time. A request that arrives while another is running is parked in the _pendingIap* fields, and
 * RunPendingIapCommand replays it after a success, failure or inventory callback. Plugin events
 * subscribed in the constructor carry the data: inventory results fill _skuPrices and
 * _unconsumedPurchases, a purchase success starts a consume, and a consume success goes through
 * IapSignatureCheck to RunSuccessCb, which records the sku as owed in persisted data. Inventory
 * queries wait until tuning data has arrived and billing has reported support.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Prime31;
using Debug = FC.Debug;



/// <summary>
/// Built once; the constructor stores itself in the static instance, which the rest of the class
/// reads through instance.
/// </summary>
public class IAPManager
{
	/// <summary>
	/// Not read anywhere in this class.
	/// </summary>
	public const string REAL_SKU_PREFIX = "dwn.";
	public const string SKU_PREFIX = "";
	public const string OTHER_PLATFORM_SKU_PREFIX = "dwn.";
	/// <summary>
	/// Capacity of the persisted receipt list; once full, AddReceipt overwrites it as a ring.
	/// </summary>
	public const int IAP_RECEIPT_LIST_SIZE = 100;


	/// <summary>
	/// Starts as the defaults and is replaced from tuning data in GotTuningData. GetPackageData may
	/// return a promo's table instead of this one.
	/// </summary>
	public IAPPackageData[] _packageData;
	/// <summary>
	/// Set by BillingSupportedEvent, meaning the plugin initialised. It is separate from
	/// _billingSupported, which becomes true only after an inventory query succeeds.
	/// </summary>
	private bool _billingPreSupported;
	/// <summary>
	/// Cleared by a failed inventory query or a billing-not-supported event. Purchase and
	/// ConsumeSku refuse to reach the store while this is false.
	/// </summary>
	public bool _billingSupported; 
	/// <summary>
	/// Sum of verified USD added in AddPurchasedSkuVerified for the lifetime of this object; it is
	/// not persisted.
	/// </summary>
	public float _USDSpendToday;
	/// <summary>
	/// Store prices keyed by product id, filled only from inventory results. GetPriceForSku returns
	/// "???" for a missing key, and Purchase treats that as an unknown sku.
	/// </summary>
	public Dictionary<string, string> _skuPrices = new Dictionary<string, string>();  
	/// <summary>
	/// Skus the store reports as Purchased but not yet consumed. Each inventory result rebuilds it,
	/// a data load empties it, and a successful consume removes the consumed sku.
	/// </summary>
	public HashSet<string> _unconsumedPurchases = new HashSet<string>();
    /// <summary>
    /// The one store operation in flight; nothing means idle.
    /// </summary>
    private IapStoreState _iapStoreState;
    private event Action _queryInventoryCb;
	private event Action<string> _failCb;
	private event Action<GenericStoreProduct> _successCb;
    public event Action _afterSuccessCbUnverified;
    public event Action _afterSuccessCbVerified;
    /// <summary>
    /// Set by RestorePurchases so the next inventory result or failure shows a restore outcome
    /// dialog; both handlers clear it.
    /// </summary>
    private bool _restorePurchasesAttempt;
	/// <summary>
	/// Tells PurchaseSucceededAndReceiptVerifiedEvent to skip the consume once. Purchase resets it,
	/// so PurchaseWithoutConsume sets it after calling Purchase.
	/// </summary>
	private bool _dontConsumeNext;
	private bool _gotTuningData;
	/// <summary>
	/// Time.time before which an unforced inventory query is skipped; moved 30 seconds ahead on
	/// each query.
	/// </summary>
	private float _nextQueryInventoryTime;
	/// <summary>
	/// Time.time before which an unforced pending-purchase dialog is suppressed; moved 300 seconds
	/// ahead each time one may show.
	/// </summary>
	private float _pendingSkuMessageNextTime;
	/// <summary>
	/// Counts automatic retries after inventory failures; reset by a success and by
	/// RefreshPurchaseData.
	/// </summary>
	private int _queryInventoryRetries;
	/// <summary>
	/// A parked command and its arguments in the following fields. RunPendingIapCommand copies and
	/// clears them before it dispatches.
	/// </summary>
	private IapStoreState _pendingIapCommand;
	private string _pendingIapSku;
	private bool _pendingIapForceQueryInventory;
	private TrackingEvent _pendingTrackingEvent;
    /// <summary>
    /// Number of distinct skus sent in the last query, checked against the count the store returns.
    /// </summary>
    private int _expectedQueryInventorySkuCount;
    /// <summary>
    /// Error from the last failed purchase; ConsumePurchasedFailEvent reports it in place of the
    /// consume error when it is set.
    /// </summary>
    private string _purchaseError;
	/// <summary>
	/// Sku of the current purchase or consume. RunFailCb tags failure tracking with it, and retry
	/// paths park it.
	/// </summary>
	private string _purchaseSku;
    private string _billingInitError;
	private TrackingEvent _trackingEvent;
	/// <summary>
	/// Collects signature and purchase data for the purchase in flight. _pendingIapCheck keeps it
	/// across a parked retry.
	/// </summary>
	private IapSignatureCheck _currentIapCheck;
	private IapSignatureCheck _pendingIapCheck;

	/// <summary>
	/// Called with the total purchase count across all skus that start with "coin" (or "promo" for
	/// the next one) whenever such a sku is bought.
	/// </summary>
	public static Action<int> _onCoinSkuBought;
	public static Action<int> _onPromoSkuBought;
	public static IAPManager instance;



	/// <summary>
	/// Subscribes to the persistence load and to every GoogleIAB event before init, so the init
	/// result reaches BillingSupportedEvent or BillingNotSupportedEvent.
	/// </summary>
	public IAPManager()
	{
		instance = this;
		this._billingPreSupported = false;
		this._billingSupported = false;
		this._USDSpendToday = 0;
		// Defaults until tuning data arrives; QueryInventoryInternal builds its sku list from this
		// table.
		this._packageData = PersistedDataChangeInfoPurchase._defaultPackages;
		DataPersister.instance.AddOnDataLoadedCallback(this.OnDataLoaded);
		GoogleIABManager.billingSupportedEvent += BillingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent += BillingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent += QueryInventoryEventAndroid;
		GoogleIABManager.queryInventoryFailedEvent += QueryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += PurchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent += PurchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent += PurchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent += ConsumePurchasedEventAndroid;
		GoogleIABManager.consumePurchaseFailedEvent += ConsumePurchasedFailEvent;
		this._queryInventoryRetries = 0;
		if (this._billingSupported)
		{
			Debug.Log("IAPManager: init but _billingSupported, so not doing anything");
			return;
		}
		if (this._billingPreSupported)
		{
			Debug.Log("IAPManager: init but _billingPreSupported, so calling BillingSupportedEvent()");
			this.BillingSupportedEvent();
			return;
		}
		// Plugin logging is turned off and automatic signature verification is turned on before
		// init.
		GoogleIAB.enableLogging(false);
		GoogleIAB.setAutoVerifySignatures(true);
		const string base64 = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
		
		GoogleIAB.init(base64);
	}

	/// <summary>
	/// Loaded save data may differ from what the store last reported, so the unconsumed set is
	/// dropped until the next inventory result refills it.
	/// </summary>
	private void OnDataLoaded(PersistedData persistedData)
	{
		_unconsumedPurchases.Clear();
	}

	/// <summary>
	/// Inventory queries are gated on _gotTuningData, so no query runs until this callback has
	/// fired.
	/// </summary>
	public void AfterLoaded()
	{
		TuningDataManager.instance.AddOnGotTuningDataCallback(GotTuningData);
	}

    /// <summary>
    /// Returns the last valid index of the base table, not its length; six packages give 5. The
    /// promo table is ignored.
    /// </summary>
    public int GetPackageDataSize()
    {
        return instance._packageData.Length - 1;
    }

    /// <summary>
    /// Linear exact-match search over the active table, which is the promo table when a coin store
    /// promo exists. Returns null and logs an error when nothing matches.
    /// </summary>
    public IAPPackageData GetPackageDataBySku(string sku)
    {
        var ipd = GetPackageData();
        if (ipd != null && ipd.Length > 0) {
    		int len = ipd.Length;
    		for (int i = 0; i < len; i++) {
    			if (ipd[i].sku == sku)
    				return ipd[i];
            }
        } else {
            Debug.LogError("IapManager.GetPackageDataBySku: no data");
        }

		Debug.LogError("IapManager.GetPackageDataBySku: can't find package for sku " + sku);
		return null;
    }

    /// <summary>
    /// Reads the base table even while a promo is active; an out-of-range index throws
    /// IndexOutOfRangeException.
    /// </summary>
    public IAPPackageData GetPackageDataByIndex(int index)
    {
        return _packageData[index];
    }

    /// <summary>
    /// A coin store promo's package list takes precedence over the base table.
    /// </summary>
    public IAPPackageData[] GetPackageData()
    {
		Promo p = PromoManager.instance.GetCoinStorePromo();
        if (p != null) {
            return p._info._iapPackageData;
        }
        return instance._packageData;
    }

    /// <summary>
    /// Rebuilds the package table from tuning data. If billing initialised before tuning arrived,
    /// the query QueryInventory skipped then is started now through BillingSupportedEvent.
    /// </summary>
    void GotTuningData(TuningData data)
    {
        this._gotTuningData = true;
        PersistedDataChangeInfoPurchase.UpdateCoinPackages(string.Empty, data.coinPurchaseData, out _packageData);
        if (_billingPreSupported)
        {
            BillingSupportedEvent();
        }
    }
	public static bool IsFreeIap()
	{
        return false;
	}
   /// <summary>
   /// Prices come only from a successful inventory query, so every sku is invalid before the first
   /// one succeeds.
   /// </summary>
   public bool IsValidSku(string sku) {
       if (String.IsNullOrEmpty(sku))
           return false;
       if (_skuPrices != null) {
            if (_skuPrices.ContainsKey(sku) || (!String.IsNullOrEmpty(IAPManager.SKU_PREFIX) && _skuPrices.ContainsKey(IAPManager.SKU_PREFIX + sku)))
                return true;
        }
        return false;
   }
	/// <summary>
	/// An owed or unconsumed sku is shown first, with force bypassing the five-minute dialog
	/// throttle. Only with neither present does it query the store; QueryInventoryEvent or
	/// QueryInventoryFailedEvent then shows the outcome.
	/// </summary>
	public void RestorePurchases()
	{
		string sku = HasOwedOrUnconsumedSku();
		if (!string.IsNullOrEmpty(sku))
		{
            // dialog
			this.ShowPendingSkuDialog(sku, true, true);
			return;
		}
		// Both flags must be set: the plugin initialised and an earlier inventory query succeeded.
		if (!this._billingPreSupported || !this._billingSupported)
		{
            // dialog
			const string title = "Restore Purchases Failed";
			const string desc = "Restore Purchases failed: billing is not supported. \nRestarting the app or your phone might fix this.";
			UiManager.instance.ShowGenericDialog(title, desc, null, "Ok", "No");
			return;
		}
		this._restorePurchasesAttempt = true;
		this.RefreshPurchaseData(null, true);
	}
	/// <summary>
	/// When the sku is already known as unconsumed or owed, the store is skipped and the inventory
	/// callbacks and any parked command run at once. Before billing initialises it returns without
	/// doing anything.
	/// </summary>
	public void RefreshPurchaseData(string sku = null, bool force = true)
	{
		if (!string.IsNullOrEmpty(sku) && HasUnconsumedSku(sku))
		{
			this.RunQueryInventoryCb();  
			return;
		}
		if (!string.IsNullOrEmpty(sku) && HasOwedSku(sku))
		{
			this.RunQueryInventoryCb();  
			return;
		}
		if (!this._billingPreSupported)
		{
			return;
		}
		// A fresh refresh clears the stored init error and restarts the retry budget.
		this._billingInitError = null;
        _queryInventoryRetries = 0;
        QueryInventory(force);
	}

    /// <summary>
    /// The query it starts is dropped until tuning data arrives; GotTuningData calls this again at
    /// that point.
    /// </summary>
    void BillingSupportedEvent()
    {
        _billingPreSupported = true;
        Debug.Log("IAPManager: BillingSupportedEvent, got tuning data = " + _gotTuningData);
        QueryInventory(true);
    }

	/// <summary>
	/// Runs through Brain's coroutine runner; before tuning data arrives the call is ignored.
	/// </summary>
	void QueryInventory(bool force = true)
	{
		if (this._gotTuningData)
			Brain.instance.StartCoroutine(QueryInventoryCor(force));
	}

	/// <summary>
	/// If an operation is in flight, a query is parked, unless the one running is already a query.
	/// </summary>
	IEnumerator QueryInventoryCor(bool force)
	{
		if (this._iapStoreState != IapStoreState.nothing)
		{
			Debug.Log("IAPManager: QueryInventoryCor: not querying inventory because we're already doing something: " + this._iapStoreState.ToString());
			if (this._iapStoreState != IapStoreState.doingQueryInventory)
			{
				this._pendingIapCommand = IapStoreState.doingQueryInventory;
				this._pendingIapForceQueryInventory  = force;
			}
			yield break;
		}
		if (!this._billingPreSupported)
		{
			Debug.Log("IAPManager: QueryInventoryCor: not querying inventory because _billingPreSupported = false");
			yield break;
		}
		// Force is ignored in the first 120 real seconds. With the next time at 35, a forced call
		// at real time 20 and Time.time 20 is skipped.
		if (force && Time.realtimeSinceStartup <= 120f)
			force = false;
		if (force || Time.time >= this._nextQueryInventoryTime)
		{
			this._nextQueryInventoryTime = Time.time + 30f;
			this.QueryInventoryInternal();
			yield break;
		}
		Debug.Log("IAPManager: QueryInventoryCor: not querying inventory because time. " + Time.time.ToString() + " vs " + this._nextQueryInventoryTime);
		yield break;
	}

	/// <summary>
	/// Builds a deduplicated set of package skus with a non-zero price, promo skus and piggy bank
	/// skus, so the count sent matches the count expected back.
	/// </summary>
	void QueryInventoryInternal()
    {
        if (!_gotTuningData)
			return;
		var skusWeCareAbout = new HashSet<string>();
        
        foreach (var data in _packageData)
        {
			// Packages with a null sku or a zero dollar price are not queried and never get a
			// store price.
			if (data.sku != null && data.dollarPrice != 0)
				skusWeCareAbout.Add(IAPManager.GetOverrideSku(data.sku));  // have to make sure GooglePlay sends back sku, even for promos
		}
        if (TuningDataManager._data.promoSkus != null)
        {
		    foreach (var promoSku in TuningDataManager._data.promoSkus)
		    {
                var overrideSku = IAPManager.GetOverrideSku(promoSku);
                if (!skusWeCareAbout.Contains(overrideSku))
			        skusWeCareAbout.Add(overrideSku);  // have to make sure GooglePlay sends back sku, even for promos
		    }
        }
        if (TuningDataManager._data._piggyBankSkus != null)
        {
		    foreach (var promoSku in TuningDataManager._data._piggyBankSkus)
		    {
                skusWeCareAbout.Add(IAPManager.GetOverrideSku(promoSku));  // have to make sure GooglePlay sends back sku, even for promos
		    }
        }
        // This check replaces any command already parked, including a parked purchase or consume,
        // with a forced query.
        if (_iapStoreState != IapStoreState.nothing)
		{
			Debug.Log("IAPManager: QueryInventoryInternal: not querying inventory because we're already doing something: " + _iapStoreState);
            _pendingIapCommand = IapStoreState.doingQueryInventory;
            _pendingIapForceQueryInventory = true;
			return;
		}

		// Brain's query waiter starts here; RunQueryInventoryCb, RunFailCb and RunSuccessCb cancel
		// it.
		Brain.instance.RunIapQueryInventoryWaiter();
		this._iapStoreState = IapStoreState.doingQueryInventory;
		_expectedQueryInventorySkuCount = skusWeCareAbout.Count;

		Debug.Log("IAPManager: QueryInventoryInternal: querying inventory with " + _expectedQueryInventorySkuCount.ToString("N0") + " skus");

		GoogleIAB.queryInventory(skusWeCareAbout.ToArray());
	}
	/// <summary>
	/// Returns its input unchanged. Skus sent to GoogleIAB here pass through GetOverrideSku, and
	/// product ids from the store pass through GetNormalSku.
	/// </summary>
	public static string GetOverrideSku(string sku)
	{
		return sku;
	}
	public static string GetNormalSku(string sku)
	{
		return sku;
	}
	/// <summary>
	/// _billingPreSupported is left as it is, so later refresh calls may still query the store.
	/// </summary>
	void BillingNotSupportedEvent(string error)
	{
		this._billingSupported = false;
		this._iapStoreState = IapStoreState.nothing;
		Debug.Log("IAPManager: BillingNotSupportedEvent");
		Debug.Log(error);
	}
	void BillingNotSupportedEvent() 
	{
        BillingNotSupportedEvent("Can not get items from Amazon Store.");
	}
    /// <summary>
    /// Sku entries carry a price and purchase entries carry a purchaseState; both are turned into
    /// GenericStoreProduct and passed on.
    /// </summary>
    void QueryInventoryEventAndroid(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        List<GenericStoreProduct> genericStoreSkus = new List<GenericStoreProduct>();
        foreach (GoogleSkuInfo sku in skus)
            genericStoreSkus.Add(new GenericStoreProduct(GetNormalSku(sku.productId), sku.price));
        
        List<GenericStoreProduct> genericStorePurchases = new List<GenericStoreProduct>();
        foreach (GooglePurchase purchase in purchases)
		{
            genericStorePurchases.Add(new GenericStoreProduct(GetNormalSku(purchase.productId), purchase.purchaseState));
		}
		QueryInventoryEvent(genericStoreSkus, genericStorePurchases);
    }
    void QueryInventoryEvent(List<GenericStoreProduct> skus, List<GenericStoreProduct> purchases) 
	{
		Debug.Log(string.Format("IAPManager: QueryInventoryEvent success. got {0} skus.", skus.Count));

        // A count mismatch is logged with a log dump and the throttle is zeroed so the next query
        // is not delayed. The result is still processed as a success.
        if (skus.Count() != _expectedQueryInventorySkuCount) {
            Debug.LogErrorFormat("ERROR! Expected sku count did not match returned sku count! {0} vs {1}", _expectedQueryInventorySkuCount, skus.Count);
            var sb = new StringBuilder();
            sb.Append("Skus received:");
            foreach (var sku in skus) {
                sb.AppendFormat(" {0}:{1}", sku.productId, sku.price);
            }
            _nextQueryInventoryTime = 0;
            Debug.LogError(sb);
			ConsoleLog.instance.SendLogDump();
        }

        _queryInventoryRetries = 0;
		this._billingSupported = true;
		this._iapStoreState = IapStoreState.nothing;
		{
		    var sb = new StringBuilder();
            sb.Append("IAPManager: got products:");
            // A price is added only when its id is absent, so the first price seen for an id is
            // kept.
            foreach (var sku in skus) {
    			if (!this._skuPrices.ContainsKey(sku.productId))
	    			this._skuPrices.Add(sku.productId, sku.price);
			    sb.AppendFormat(" {0}:{1}", sku.productId, sku.price);
            }
            Debug.Log(sb.ToString());
        }
		{
			// Rebuilds the unconsumed set from purchases in the Purchased state. Non-promo skus
			// show a dialog as they are met; the throttle usually lets only the first one show
			// unless restoring.
			bool gotUnconsumed = false;
			this._unconsumedPurchases.Clear();
			string ownedPendingSkuJunkType = null;
			foreach (var purchase in purchases) {
				if (purchase.purchaseState == GooglePurchase.GooglePurchaseState.Purchased) {
					Debug.Log("got unconsumed purchase. saving it. sku(" + purchase.productId + ") status(" + purchase.purchaseState + ")");
					this._unconsumedPurchases.Add(purchase.productId);
					// A promo is reported only if it was the last Purchased entry. For [coinA,
					// promoB], promoB gets a dialog after the loop; for [promoB, coinA], a later
					// non-promo resets it and no promo dialog shows.
					if (purchase.productId.Contains("promo")) {
						ownedPendingSkuJunkType = purchase.productId;
					} else {
						this.ShowPendingSkuDialog(purchase.productId, _restorePurchasesAttempt);
						ownedPendingSkuJunkType = null;
					}
					gotUnconsumed = true;
				}
			}
			if (!string.IsNullOrEmpty(ownedPendingSkuJunkType))
				this.ShowPendingSkuDialog(ownedPendingSkuJunkType, _restorePurchasesAttempt);
			// Only the first owed sku is shown, because the loop breaks after one.
			if (DataPersister.instance._data.owedSkus != null) {
				foreach (var owedSku in DataPersister.instance._data.owedSkus) {
					this.ShowPendingSkuDialog(owedSku);
					gotUnconsumed = true;
					break;
				}
			}
			// A restore that found no unconsumed or owed sku tells the player nothing was found.
			if (_restorePurchasesAttempt) {
				_restorePurchasesAttempt = false;
				if (!gotUnconsumed)
					this.ShowNoPurchasesToRestoreDialog();
			}
		}
		// Runs the inventory listeners, then any parked command.
		RunQueryInventoryCb();
	}

	public void ShowNoPurchasesToRestoreDialog()
	{
		var title = "Restore Purchases Failed";
		var desc = "We couldn't find any purchases to be restored.";
		UiManager.instance.ShowGenericDialog(title, desc, null, "OK", string.Empty);
	}

	/// <summary>
	/// Unless force is set, at most one dialog per 300 seconds. Promo skus advance the throttle but
	/// show no dialog, because their branch clears onlyForRestorePurchases.
	/// </summary>
	public void ShowPendingSkuDialog(string sku, bool force = false, bool showNoPurchasesToRestoreForPromo = false)
	{
        bool onlyForRestorePurchases = false;
		if (force || Time.time >= this._pendingSkuMessageNextTime)
		{
            onlyForRestorePurchases = true;
			this._pendingSkuMessageNextTime = Time.time + 300f;
			string title = "Found Pending Purchase!";
			string desc = null;
			string extraData = null;
			if (sku.Contains("promo"))
			{
				extraData = "To get your on-sale purchase, open up the sale window again.\n";
                onlyForRestorePurchases = false;
			}
			else if (sku.Contains("unlock"))
			{
				extraData = "To claim your unlock, enter any locked machine.\n";
			}
            else if (sku.Contains("bank"))
            {
                extraData = "To get your piggy bank coins, click the piggy bank.\n";
            }
			else
			{
				extraData = "To get your coins, open up the Coin Store.\n";
			}
            if (onlyForRestorePurchases)
            {
				desc = string.Format("You have a purchase waiting for you: {0}.\n{1}  If you need additional help, contact us from the Options screen.", sku, extraData);
                // Suppressed when the current full-screen window shows its own pending-sku
                // message.
                if (UiManager.instance._currentFullScreenWindow == null || !UiManager.instance._currentFullScreenWindow.HasCustomPendingSkuMessage())
				    UiManager.instance.ShowGenericDialog(title, desc, null, "OK", string.Empty);
			}
		}
	}
	/// <summary>
	/// Marks billing unsupported and retries the query directly, bypassing the time throttle. A
	/// restore attempt reports failure on the first error, even when a retry follows.
	/// </summary>
	public void QueryInventoryFailedEvent(string error)
	{
		Debug.Log("IAPManager: QueryInventoryFailedEvent");
		Debug.Log(error);
		this._billingInitError = error;
		this._iapStoreState = IapStoreState.nothing;
		this._billingSupported = false;
		if (this._restorePurchasesAttempt)
		{
			this._restorePurchasesAttempt = false;
            const string title = "Restore Purchases Failed";
            string desc = "Restore Purchases failed: could not query the store. " + error;
			UiManager.instance.ShowGenericDialog(title, desc, null, "OK", string.Empty);
		}
		// Retries while the counter is 0 to 4. That gives five retries after the first failure, so
		// the sixth failure in a row runs the fail callbacks.
		if (this._queryInventoryRetries <= 4)
		{
			this._queryInventoryRetries++;
			this.QueryInventoryInternal();
			return;
		}
		RunFailCb(error);
	}
	void QueryInventoryFailedEvent()
	{
		QueryInventoryFailedEvent("Can't get list of Amazon items.");
	}
	/// <summary>
	/// "???" is the missing-price sentinel that Purchase checks.
	/// </summary>
	public string GetPriceForSku(string sku)
	{
		if (!String.IsNullOrEmpty(sku) && _skuPrices != null && _skuPrices.ContainsKey(sku))
		{
			return this._skuPrices[sku] ;
		}
		return "???";
	}
	/// <summary>
	/// Finds the first package priced below the sku's USD value and uses the ratio of the one
	/// before it. With prices [100,50,20,10,5,2] and usd 15, 10 matches at i=3, so the 20 package's
	/// points per dollar are scaled by 15. If none is below, index 5 is used.
	/// </summary>
	public float GetVipPointsForSku(Brain brain, string sku)
	{
		var usd = GetUsdPriceForSku(sku);
		IAPPackageData closest = null;		
		for (int i = 0; i < _packageData.Length; i++)
		{
			if (_packageData[i].dollarPrice < usd) {
				if (i == 0) {
					closest = _packageData[0];
					break;
				}
				closest = _packageData[i-1];
				break;
			}
		}
		if (closest == null) {
			closest = _packageData[5];
		}
		float pointsPerUsd = closest.vipPoints / closest.dollarPrice;
		return pointsPerUsd * usd;
	}

	/// <summary>
	/// Reads the USD price from the sku text: digits are kept, '_' becomes '.', and every other
	/// character is dropped. For "pack_4_99" that gives "4.99", which parses to 4.99. A null or
	/// empty sku returns 12.34 after an error upload; unparseable text such as "a_b_1" ("..1")
	/// returns 0.
	/// </summary>
	public float GetUsdPriceForSku(string sku)
	{	
		if (string.IsNullOrEmpty(sku))
		{
            RemoteSaves.instance.UploadUserError("MAT", "GetUsdPriceForSku: sku is null or empty", false);
            return 12.34f;
		}
        int len = sku.Length;
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < len; i++)
        {
            char c = sku[i];
            if (Char.IsDigit(c))
                sb.Append(c);
            else if (c == '_')
                sb.Append(".");
        }
        var normString = sb.ToString();
        if (!String.IsNullOrEmpty(normString))
        {

            float price = 0;
            if (Single.TryParse(normString, out price))
                return price;
        }
        RemoteSaves.instance.UploadUserError("IAP", string.Format("GetUsdPriceForSku: missing sku: {0}", sku), false);
		return 0f;
	}
	/// <summary>
	/// Registers a one-shot fail logger and buys with a debug tracking event. The flag is set after
	/// Purchase because Purchase resets it before contacting the store.
	/// </summary>
	public void PurchaseWithoutConsume(string sku)
	{
		AddCallbacks(null, this.PurchaseWithoutConsumeFailCallback, null);
		Purchase(new PurchaseRequest(sku, TreasurePrizeType.None, 0.0), new TrackingEvent(TrackingEventCategory.debug, TrackingEventType.None));
		this._dontConsumeNext = true;
	}
	void PurchaseWithoutConsumeFailCallback(string errorMsg)
	{
		// The callback removes itself, so it handles a single failure.
		RemoveCallbacks(null, this.PurchaseWithoutConsumeFailCallback, null);
		Debug.Log("IAPManager: PurchaseWithoutConsume error: " + errorMsg);
	}
	
	/// <summary>
	/// Tracking gets the VIP-adjusted coin amount and VIP bonus, truncated to whole numbers by the
	/// ulong casts.
	/// </summary>
	public void Purchase(IAPPackageData package, TrackingEvent trackingEvent)
	{
		double amt = package.FinalCoinAmount(Brain.instance._vipManagerModel);
		trackingEvent.coin_source = (ulong)amt;
		trackingEvent.vip_bonus = (ulong)package.GetVipAddCoinAmount(Brain.instance._vipManagerModel);
		Purchase(new PurchaseRequest(package.sku, TreasurePrizeType.None, amt), trackingEvent);
	}
	
	/// <summary>
	/// Checks run in a fixed order: a known price, a guid, an owed sku, an unconsumed sku, no newer
	/// save, an idle store, then billing support. Only after all of them does the store purchase
	/// start, with the guid as payload.
	/// </summary>
	public void Purchase(PurchaseRequest pr, TrackingEvent trackingEvent) 
	{
		string sku = GetNormalSku(pr._sku);
		Debug.Log("IAPManager: Purchase: " + sku);
		if (this.GetPriceForSku(sku) == "???")
		{
			Debug.LogError("Error! this sku price is not found! " + sku);
			RunFailCb("Price not found.");
			return;
		}
        if (DataPersister.instance == null || DataPersister.instance._data == null || string.IsNullOrEmpty(DataPersister.instance._data.guid)) {
            Debug.Log("IAPManager: Purchase: guid is not set yet.");
            RunFailCb("We're still setting up your game. Please try your purchase in a couple of minutes.");
            return;
        }
		// An owed sku has been paid but not delivered, so success listeners get it again without a
		// store trip.
		if (this.HasOwedSku(sku)) 
		{
			Debug.Log("IAPManager: Purchase: already own sku. " + sku);
			this._trackingEvent = trackingEvent;
			RunSuccessCb(new GenericStoreProduct(sku, null, trackingEvent));
			return;
		}
		// A bought but unconsumed sku skips the purchase and goes straight to consume.
		if (this.HasUnconsumedSku(sku)) 
		{
			Debug.Log("IAPManager: Purchase: already own sku, but need to consume it. " + sku);
			this._trackingEvent = trackingEvent;
			ConsumeSku(sku, trackingEvent);
			return;
		}
		
        _dontConsumeNext = false;
		
		if (UiManager.instance._getNewestSave)
		{
			RunFailCb("Error: you have a newer save available. Please return to the lobby.");
			return;
		}
		// Busy with a query, the purchase is parked silently to run after it. Any other busy state
		// also reports a failure, yet still overwrites the parked command.
		if (this._iapStoreState != IapStoreState.nothing)
		{
			if (this._iapStoreState != IapStoreState.doingQueryInventory)
				RunFailCb("Error: invalid state for purchase: " + this._iapStoreState.ToString());
			
			this._pendingIapCommand = IapStoreState.doingPurchase;
            this._pendingIapSku = sku;
			this._pendingTrackingEvent = trackingEvent;
			return;
		}
		// Besides failing, it starts a forced refresh so a later attempt may find billing
		// supported.
		if (!this._billingSupported)
		{
            if (string.IsNullOrEmpty(_billingInitError)) {
                RunFailCb("Error: Store initialization failed.");
            } else {
                RunFailCb("Store error: " + _billingInitError);
            }
			this.RefreshPurchaseData(null, true);
			return;
		}
		// State, sku and tracking are set before the plugin call because its events read them.
		this._iapStoreState = IapStoreState.doingPurchase;
		this._purchaseSku = sku;
		this._trackingEvent = trackingEvent;
		Brain.instance.RunIapStoreWaiter();
        // Paired with SetPortraitDisabled in the success, failure and AfterFailWait paths.
        SocialNetworkFacebook.SetPortraitEnabled();
        // Each store purchase gets a fresh check that carries its tracking event into the order
        // and verification steps.
        _currentIapCheck = new IapSignatureCheck(trackingEvent);
		GoogleIAB.purchaseProduct(GetOverrideSku(this._purchaseSku), DataPersister.instance._data.guid);
	}
    /// <summary>
    /// Same gatekeeping as Purchase but without the price and owned checks; a null trackingEvent
    /// keeps the current one.
    /// </summary>
    public void ConsumeSku(string sku, TrackingEvent trackingEvent)
    {
        sku = GetNormalSku(sku);
        if (trackingEvent != null)
    		this._trackingEvent = trackingEvent;
        if (UiManager.instance._getNewestSave)
        {
            RunFailCb("Error: you have a newer save available. Please return to the lobby.");
            return;
        }
        Debug.Log("IAPManager: ConsumeSku: " + sku);
        if (!_billingSupported)
        {
            if (string.IsNullOrEmpty(_billingInitError)) {
                RunFailCb("Error: Store initialization failed.");
            } else {
                RunFailCb("Store error: " + _billingInitError);
            }
            this.RefreshPurchaseData(null, true);
            return;
        }
        if (this._iapStoreState != IapStoreState.nothing)
        {
            // No failure is reported while a query runs, or while a consume runs with this same
            // sku parked. Otherwise it fails, and in every case the consume is parked.
            if (this._iapStoreState != IapStoreState.doingQueryInventory && !(this._iapStoreState == IapStoreState.doingConsume && this._pendingIapSku == sku))
                RunFailCb("Error: invalid state for consume: " + this._iapStoreState);
            this._pendingIapCommand = IapStoreState.doingConsume;
            this._pendingIapSku = sku;
            return;
        }
        this._iapStoreState = IapStoreState.doingConsume;
        this._purchaseSku = sku;
        Brain.instance.RunIapStoreWaiter();
        // A consume with no check in progress, such as one replayed from inventory, gets a new
        // check so ConsumePurchasedEventAndroid can record the order.
        if (_currentIapCheck == null && _trackingEvent != null)
			_currentIapCheck = new IapSignatureCheck(_trackingEvent);
        GoogleIAB.consumeProduct(GetOverrideSku(this._purchaseSku));
    }

	/// <summary>
	/// Missing purchase data marks the save shady and goes down the failure path with code 0.
	/// </summary>
	void PurchaseSucceededEvent(GooglePurchase purchase)
    {
		SocialNetworkFacebook.SetPortraitDisabled();
        if (purchase == null || String.IsNullOrEmpty(purchase.productId))
        {
            RemoteSaves.instance.UploadUserError("IAP", "error: GooglePurchase or productId is null", false);
            DataPersister.instance._data.shady = true;
            PurchaseFailedEvent("Store error. Please try again.", 0);
            return;
        }
        PurchaseSucceededAndReceiptVerifiedEvent(new GenericStoreProduct(GetNormalSku(purchase.productId), null));
	}

    /// <summary>
    /// Adds the store's purchase data and signature to the current check, creating one if needed. A
    /// true Verify() releases it.
    /// </summary>
    void PurchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature)
    {
        if (_currentIapCheck == null)
			_currentIapCheck = new IapSignatureCheck(_trackingEvent);
        _currentIapCheck.AddSignature(purchaseData, signature);
        Debug.Log(string.Format("Purchase complete. awaiting verification. {0}", _currentIapCheck));
        if (_currentIapCheck.Verify())
			_currentIapCheck = null;
    }

    /// <summary>
    /// Has a side effect: a receipt already in the persisted list marks the save shady.
    /// </summary>
    public bool IsUniqueReceipt(string receipt)
    {
        if (DataPersister.instance._data.iapReceipts.Contains(receipt))
        {
            DataPersister.instance._data.shady = true;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Below 100 receipts it appends. After that it overwrites slot iapRIdx % 100 and advances the
    /// index, so iapRIdx 103 writes slot 3. It then records verified spend, saves, and sends a USD
    /// revenue event through the Adjust SDK.
    /// </summary>
    public void AddReceipt(string receipt, string sku)
    {
        var receipts = DataPersister.instance._data.iapReceipts;
        if (receipts.Count < IAP_RECEIPT_LIST_SIZE)
        {
            receipts.Add(receipt);
        }
        else
        {
            receipts[DataPersister.instance._data.iapRIdx % IAP_RECEIPT_LIST_SIZE] = receipt;
            DataPersister.instance._data.iapRIdx++;
        }
        var usd = GetUsdPriceForSku(sku);
        AddPurchasedSkuVerified(sku, usd, receipt);
        DataPersister.instance.SaveData(true, false);
		var adjustEvent = new com.adjust.sdk.AdjustEvent("h9d6ko");
		adjustEvent.setRevenue(usd, "USD");
		com.adjust.sdk.Adjust.trackEvent(adjustEvent);
    }

    /// <summary>
    /// Marks the tracking event successful and stamps it with the order id before logging the new
    /// order.
    /// </summary>
    private void NewOrderTracking(string orderId)
    {
        if (_trackingEvent != null) {
            _trackingEvent.success = true;
            _trackingEvent.txt_val = orderId;
            if (_trackingEvent.sku.IsNotEmpty())
                _trackingEvent.sku = GetNormalSku(_trackingEvent.sku);
        }
        DataPersister.instance._log.PurchaseTracking_NewOrder(orderId, _trackingEvent);
    }

    /// <summary>
    /// Cancels all three waiters. Unless _dontConsumeNext is set, it consumes directly through the
    /// plugin, without ConsumeSku's checks and without changing _purchaseSku.
    /// </summary>
    void PurchaseSucceededAndReceiptVerifiedEvent(GenericStoreProduct purchase) 
    {
		Debug.Log("IAPManager: Purchase success. Now consuming product: " + purchase.productId);
		Brain.instance.CancelIapQueryInventoryWaiter();
		Brain.instance.CancelIapStoreWaiter();
		Brain.instance.CancelIapFailWaiter();
        this._purchaseError = null;
        if (this._dontConsumeNext)
        {
            this._dontConsumeNext = false;
            this._iapStoreState = IapStoreState.nothing;
            return;
        }
        this._iapStoreState = IapStoreState.doingConsume;
        Brain.instance.RunIapStoreWaiter();
        GoogleIAB.consumeProduct(GetOverrideSku(purchase.productId));
	}
	/// <summary>
	/// -1 stands for "no response code"; the code 0 passed elsewhere matches neither special case
	/// below.
	/// </summary>
	public void PurchaseFailedEvent(string error)
	{
        PurchaseFailedEvent(error, -1);
	}

	/// <summary>
	/// A bad response (-1002) re-parks the current operation, and "already owned" (7) parks a
	/// consume. Both keep the sku, tracking and check and return without idling the state or
	/// calling listeners. The parked command runs only after a later fail, success or inventory
	/// callback finds the state idle.
	/// </summary>
	public void PurchaseFailedEvent(string error, int responseCode)
	{
        Debug.Log("IAPManager: PurchaseFailedEvent: " + responseCode + ", " + error);
		bool responseCodeInvalid = false;
        
        if (responseCode == -1002 || error.Contains("-1002:Bad response received")) {
			_pendingIapCommand = _iapStoreState;
			responseCodeInvalid = true;
		}
        if (responseCode == 7 || error.Contains("7:Item Already Owned")) {
			_pendingIapCommand = IapStoreState.doingConsume;
			responseCodeInvalid = true;
		}
		if (responseCodeInvalid) {
			_pendingIapSku = _purchaseSku;
			_pendingTrackingEvent = _trackingEvent;
			_pendingIapCheck = _currentIapCheck;
			return;
		}
		// A terminal failure idles the state and runs the fail listeners, which then replay any
		// parked command.
		SocialNetworkFacebook.SetPortraitDisabled();
		this._trackingEvent = null;
		this._purchaseError = error;
		this._iapStoreState = IapStoreState.nothing;
		this.RunFailCb(error);
	}

	/// <summary>
	/// Hands "Purchase cancelled." to Brain's fail waiter; the success and failure paths cancel
	/// that waiter.
	/// </summary>
	public void OnResumePause()
	{
		Brain.instance.RunIapFailWaiter("Purchase cancelled.");
	}
	
	/// <summary>
	/// The same terminal failure as PurchaseFailedEvent's final branch.
	/// </summary>
	public void AfterFailWait(string error)
	{
		Debug.Log("IAPManager: PurchaseFailedEvent - AfterFailWait: " + error);
		SocialNetworkFacebook.SetPortraitDisabled();
		this._purchaseError = error;
		this._iapStoreState = IapStoreState.nothing;
		this.RunFailCb(error);
	}

	/// <summary>
	/// Missing data, or an order id already in the receipt list, marks the save shady and fails.
	/// Otherwise the sku leaves the unconsumed set, joins the current check, and the order is
	/// logged.
	/// </summary>
	void ConsumePurchasedEventAndroid(GooglePurchase purchase) 
    {
        if (purchase == null || string.IsNullOrEmpty(purchase.productId))
        {
            RemoteSaves.instance.UploadUserError("IAP", "error: GooglePurchase or productId is null", false);
            DataPersister.instance._data.shady = true;
            PurchaseFailedEvent("Store error. Please try again.", 0);
            return;
        }
        purchase.productId = GetNormalSku(purchase.productId);
		if (this._unconsumedPurchases != null)
			this._unconsumedPurchases.Remove(purchase.productId);  
        if (purchase.orderId.IsNotEmpty() && !IsUniqueReceipt(purchase.orderId))
        {
            this.PurchaseFailedEvent("Not a unique receipt: purchase.orderId", 0);
            DataPersister.instance._data.shady = true;
            return;
        }

        if (_currentIapCheck == null) {
            Debug.LogError("IAP CHECK NULL!");
            ConsoleLog.instance.SendLogDump();
        } else {
            _currentIapCheck.AddGooglePurchase(purchase);
            NewOrderTracking(_currentIapCheck.orderId);
        }
        // A shady save is delivered only after Verify calls ReceiptVerified; PurchaseFailedEvent
        // is used on rejection. Otherwise delivery happens at once and verification follows.
        if (DataPersister.instance._data.shady)
        {
            Debug.Log(string.Format("IAPManager: shady. verifying receipt first. check: {0}", _currentIapCheck));
			if (_currentIapCheck != null && _currentIapCheck.Verify(ReceiptVerified, PurchaseFailedEvent))
				_currentIapCheck = null;
        } else {
            Debug.Log(string.Format("IAPManager: not shady. verifying receipt after. check: {0}", _currentIapCheck));
			if (_currentIapCheck != null) {
                ReceiptVerified(_currentIapCheck);
				if (_currentIapCheck.Verify())
					_currentIapCheck = null;
            }
        }
	}
    /// <summary>
    /// Builds the product from the check so success listeners get its order id and tracking event.
    /// </summary>
    void ReceiptVerified(IapSignatureCheck check)
    {
        ConsumePurchasedEvent(new GenericStoreProduct(check.sku, check.orderId, check.tracking));
    }
	void ConsumePurchasedEvent(GenericStoreProduct purchase)
	{
        Debug.Log(string.Format("IAPManager: Consume product success. trackingNull={0}", purchase.tracking == null));
        this._iapStoreState = IapStoreState.nothing;
        this.RunSuccessCb(purchase);
	}

	/// <summary>
	/// For the plugin's "not purchased or not queried" message it requeries inventory and parks a
	/// consume of the same sku. RunQueryInventoryCb drops that parked consume if the sku is no
	/// longer unconsumed.
	/// </summary>
	void ConsumePurchasedFailEvent(string error) 
	{
		this._iapStoreState = IapStoreState.nothing;
		Debug.Log("IAPManager: ConsumePurchasedFailEvent: " + error);
        if (error.Contains("you cannot consume a project that has not been purchased or if you have not first queried your inventory to retreive the purchases."))
        {
            this.QueryInventoryInternal();
            this._pendingIapSku = this._purchaseSku;
			this._pendingIapCommand = IapStoreState.doingConsume;
			return;
        }
		// An earlier purchase error takes precedence over the consume error in what listeners see.
		if (string.IsNullOrEmpty(this._purchaseError))
		{
			this.RunFailCb(error);
			return;
		}
		this.RunFailCb(this._purchaseError);
	}
	
	/// <summary>
	/// Runs only when idle. All parked fields are copied and cleared before dispatch, so the
	/// command can park a new one without it being wiped. Purchases replay with an amount of 0.
	/// </summary>
	void RunPendingIapCommand()
	{
		if (this._pendingIapCommand != IapStoreState.nothing)
		{
			if (this._iapStoreState != IapStoreState.nothing)
			{
				Debug.LogError(string.Format("IAPManager: RunPendingIapCommand: ({0}) iap store state is still doing something: {1}", this._pendingIapCommand, this._iapStoreState));
			}
			else
			{
				Debug.Log(string.Format("IAPManager: RunPendingIapCommand: running it. command({0})", this._pendingIapCommand));
				IapStoreState tempPendingIapCommand = this._pendingIapCommand;
				string tempPurchasedSku = this._pendingIapSku;
				bool tempForceQueryInventory = this._pendingIapForceQueryInventory;
				TrackingEvent tempTrackingEvent = this._pendingTrackingEvent;
				// The parked check becomes current, so a replayed consume reuses the original
				// purchase's signature data.
				_currentIapCheck = this._pendingIapCheck;
				_pendingIapCheck = null;
				this._pendingIapCommand = IapStoreState.nothing;
				this._pendingIapSku = null;
				this._pendingIapForceQueryInventory = false;
				this._pendingTrackingEvent = null;
				switch (tempPendingIapCommand)
				{
				case IapStoreState.doingQueryInventory:
					this.RefreshPurchaseData(tempPurchasedSku, tempForceQueryInventory);
					break;
				case IapStoreState.doingPurchase:
					this.Purchase(new PurchaseRequest(tempPurchasedSku, TreasurePrizeType.None, 0.0), tempTrackingEvent);
					break;
				case IapStoreState.doingConsume:
					this.ConsumeSku(tempPurchasedSku, tempTrackingEvent);
					break;
				}
				Debug.Log(string.Format("IAPManager: RunPendingIapCommand: finished. command({0}) newPendingCommand({1})", tempPendingIapCommand, this._pendingIapCommand));
			}
		}
	}

    public void ForcePurchaseError(string msg)
    {
        RunFailCb(msg);
    }
	
	/// <summary>
	/// Uploads failure tracking, drops the current tracking and check, and cancels all waiters, but
	/// does not change _iapStoreState. Cancel messages, including -1005, reach listeners as an
	/// empty string.
	/// </summary>
	void RunFailCb(string msg) 
	{
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.iap, TrackingEventType.purchase_failed)
		{
			sku = this._purchaseSku, txt_val = msg, cnt = 1
		}, true);
		this._trackingEvent = null;
		this._currentIapCheck = null;
		Brain.instance.CancelIapQueryInventoryWaiter();
		Brain.instance.CancelIapStoreWaiter();
		Brain.instance.CancelIapFailWaiter();
		if (this._failCb != null)
		{
			if (msg == null)
				msg = string.Empty;
			else if (msg.ToLower().Contains("user cancelled") || msg.Contains("-1005") || msg.ToLower().Contains("user cancelled"))
				msg = string.Empty;
			this._failCb(msg);
		}
		RunPendingIapCommand();
	}
	
	/// <summary>
	/// The sku is recorded as owed before listeners run. It stays owed until
	/// AddPurchasedSkuUnverified removes it, so an undelivered purchase is delivered again later.
	/// </summary>
	void RunSuccessCb(GenericStoreProduct product)
	{
		Brain.instance.CancelIapQueryInventoryWaiter();
		Brain.instance.CancelIapStoreWaiter();
		Brain.instance.CancelIapFailWaiter();
		string sku = product.productId;
		if (!string.IsNullOrEmpty(sku))
			AddOwedSku(sku);
		if (this._successCb != null)
		{
			this._successCb(product);
		}
		else
		{
			Debug.LogError("IAPManager: Success callback is null!");
		}
        if (_afterSuccessCbUnverified != null)
        {
            _afterSuccessCbUnverified();
        }
        PromoManager.ResetCheckTime();
		DataPersister.instance.SaveData(true, false);
		RunPendingIapCommand();
	}
	
	/// <summary>
	/// A parked consume whose sku the fresh inventory no longer lists as unconsumed is discarded.
	/// For example, consume "x" parked while the store returns no "x" purchase clears the parked
	/// command.
	/// </summary>
	void RunQueryInventoryCb() 
	{
		Brain.instance.CancelIapQueryInventoryWaiter();
		if (this._queryInventoryCb != null)
			this._queryInventoryCb();
		if (this._pendingIapCommand == IapStoreState.doingConsume && !this.HasUnconsumedSku(this._pendingIapSku))
		{
			this._pendingIapCommand = IapStoreState.nothing;
			this._pendingIapSku = null;
		}
		RunPendingIapCommand();
	}
	
	/// <summary>
	/// Removing first means registering the same delegate twice leaves one subscription.
	/// </summary>
	public void AddCallbacks(Action<GenericStoreProduct> purchaseSuccessCb, Action<string> purchaseFailCb, Action queryInventoryCb) 
	{
		RemoveCallbacks(purchaseSuccessCb, purchaseFailCb, queryInventoryCb);
		if (purchaseSuccessCb != null)
			this._successCb += purchaseSuccessCb;
		if (purchaseFailCb != null)
			this._failCb += purchaseFailCb;
		if (queryInventoryCb != null)
			this._queryInventoryCb += queryInventoryCb;
	}
	
	public void RemoveCallbacks(Action<GenericStoreProduct> purchaseSuccessCb, Action<string> purchaseFailCb, Action queryInventoryCb)
	{
		if (purchaseSuccessCb != null)
			this._successCb -= purchaseSuccessCb;
		if (purchaseFailCb != null)
			this._failCb -= purchaseFailCb;
		if (queryInventoryCb != null)
			this._queryInventoryCb -= queryInventoryCb;
	}

	/// <summary>
	/// Returns the first non-promo sku from the unconsumed set, then from owed skus; otherwise the
	/// last promo seen. Both are hash sets, so which sku comes first is not defined.
	/// </summary>
	public string HasOwedOrUnconsumedSku()
	{
		// prioritize non-promo skus 
		string storedUpPromo = null;
	    if (this._unconsumedPurchases != null)
        {
		    foreach (string s in this._unconsumedPurchases)
		    {
                if (s.Contains("promo"))
                    storedUpPromo = s;
                else
                    return s;
            }
        }
		if (DataPersister.instance != null && DataPersister.instance._data != null && DataPersister.instance._data.owedSkus != null) {
            foreach (var owedSku in DataPersister.instance._data.owedSkus) {
                if (owedSku.Contains("promo"))
                    storedUpPromo = owedSku;
                else
                    return owedSku;
    		}
		}
		if (!string.IsNullOrEmpty(storedUpPromo))
			return storedUpPromo;
		return null;
	}

	public bool HasUnconsumedSku(string sku)
	{
		if (this._unconsumedPurchases != null && this._unconsumedPurchases.Contains(sku))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Reads the persisted owed set and treats a missing set as empty.
	/// </summary>
	public bool HasOwedSku(string sku)
	{
		if (DataPersister.instance._data.owedSkus == null)
			return false;
		return DataPersister.instance._data.owedSkus.Contains(sku);
	}
	/// <summary>
	/// Creates the persisted set on first use; adding a sku already present changes nothing.
	/// </summary>
	public void AddOwedSku(string sku)
	{
		if (DataPersister.instance._data.owedSkus == null)
			DataPersister.instance._data.owedSkus = new HashSet<string>();
		DataPersister.instance._data.owedSkus.Add(sku);
	}
	private void RemoveOwedSku(string sku)
	{
		if (DataPersister.instance._data.owedSkus == null)
			DataPersister.instance._data.owedSkus = new HashSet<string>();
		DataPersister.instance._data.owedSkus.Remove(sku);
	}

    /// <summary>
    /// The delivery record: it clears the owed entry, bumps the purchase counters and the per-sku
    /// count, logs the processed order, then fires the prefix callbacks.
    /// </summary>
    public void AddPurchasedSkuUnverified(GenericStoreProduct product)
    {
        string sku = product.productId;
		RemoveOwedSku(sku);
		DataPersister.instance._data.numPurchases++;
		DataPersister.instance._data.lastPurchaseDate = ServerTimeManager.instance.GetServerTimeUtcNow(false);
		DataPersister.instance._data.lastSku = sku;
		var table = DataPersister.instance._data.purchasedSkus;
		if (table == null) {
			table = new Dictionary<string, int>();
			DataPersister.instance._data.purchasedSkus = table;
		}
		if (!table.ContainsKey(sku)) {
			table.Add(sku, 1);
		} else {
			table[sku] += 1;
		}
        DataPersister.instance._log.PurchaseTracking_OrderProcessed(product.orderId, product.tracking);
		// Given counts {coin_1:2, coin_5:1, promo_x:1}, buying coin_5 calls _onCoinSkuBought(3);
		// the promo callback does not fire.
		FireOnSkuBoughtCallback("coin", sku, _onCoinSkuBought, DataPersister.instance._data.purchasedSkus);
		FireOnSkuBoughtCallback("promo", sku, _onPromoSkuBought, DataPersister.instance._data.purchasedSkus);
    }

    /// <summary>
    /// Verified accounting: it adds USD to lifetime and session spend, counts the purchase, and
    /// resets spins since the last purchase. A null or empty sku is logged and ignored.
    /// </summary>
    public void AddPurchasedSkuVerified(string sku, double USD, string orderIdOrToken)
    {
        Debug.Log(string.Format("IAPManager.AddPurchasedSkuVerified: sku({0}) usd({1}) orderId({2})", sku, USD, orderIdOrToken));
        if (string.IsNullOrEmpty(sku))
        {
            const string msg = "Null sku in AddPurchasedSkuVerified! WHAT WHAT BIG PROBLEM! ";
            string fullMsg = string.Concat(msg, USD, " ", orderIdOrToken);
            Debug.LogError(fullMsg);
            return;
        }
		DataPersister.instance._log.PurchaseTracking_ReceiptVerified(orderIdOrToken);
		DataPersister.instance._data.lifetimeUsdSpendVerified += USD;
		DataPersister.instance._data.numPurchasesVerified++;
		_USDSpendToday += (float)USD;
        if (DynamicTuningManager.instance != null)
        {
            DynamicTuningManager.instance._spinsSincePurchase = 0;
        }
        if (_afterSuccessCbVerified != null)
        {
            _afterSuccessCbVerified();
        }
    }

	/// <summary>
	/// Fires only when the bought sku starts with the wanted prefix, and both the dictionary and
	/// the callback exist.
	/// </summary>
	void FireOnSkuBoughtCallback(string skuPrefixWeWant, string skuBought, Action<int> cb, Dictionary<string, int> dict)
	{
		if (dict != null && cb != null && skuBought.StartsWith(skuPrefixWeWant)) {
			cb(GetSkuPurchaseCountForSkuPrefix(skuPrefixWeWant, dict));
		}
	}

	/// <summary>
	/// Sums counts over every sku that starts with the prefix, not only the one just bought.
	/// </summary>
	int GetSkuPurchaseCountForSkuPrefix(string skuPrefix, Dictionary<string, int> dict)
	{
		int total = 0;
		foreach (var kvp in dict) {
			string sku = kvp.Key;
			int ct = kvp.Value;
			if (sku.StartsWith(skuPrefix)) {
				total += ct;
			}
		}
		return total;
	}

    /// <summary>
    /// nothing is the only state that lets a new store operation start; each other value names the
    /// operation in flight.
    /// </summary>
    enum IapStoreState
    {
        nothing,
        doingPurchase,
        doingConsume,
        doingQueryInventory
    }
    /// <summary>
    /// One shape for three store results: a price from inventory, a state from owned purchases, or
    /// an order id and tracking from a consume. purchaseState is marked NonSerialized.
    /// </summary>
    public class GenericStoreProduct
    {
        public string productId;
        public string price;
        public string orderId;
        public TrackingEvent tracking;
        [NonSerialized]
        public GooglePurchase.GooglePurchaseState purchaseState;
        public GenericStoreProduct(string sku, GooglePurchase.GooglePurchaseState purchaseState)
        {
            this.productId = sku;
            this.purchaseState = purchaseState;
        }
        public GenericStoreProduct(string sku, string price)
        {
            this.productId = sku;
            this.price = price;
        }
        public GenericStoreProduct(string sku, string orderId, TrackingEvent tracking)
        {
            this.productId = sku;
            this.orderId = orderId;
            this.tracking = tracking;
        }
    }
}
