/*
 * Defines the receipt-verification request and the purchase change record, plus static helpers
 * that turn a purchased sku into granted goods. GiveGoodsForSku strips the store prefix with
 * FixSku, classifies the sku by substring, then looks up a coin package with FindPackageForSku or,
 * for a bonus-wheel rebuy, computes vip points with GetVipPointsForPromo and sets the wheel's
 * advance flag. It finally adds vip points and coins through the Brain. UpdateCoinPackages builds
 * a package table from a flat float list, and _defaultPackages is the built-in table.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

// for iphone/androidv2 the server checks cid for validating ios/android receipts.  
// cid MUST match the actual product bought

public class IAPReceiptVerificationRequest {
	public string receipt;
	public string txId;
	public string sku;
	public int quantity;
	public string json;
	public string userId;
	public string signature;
}

/// <summary>
/// Asynchronous purchase record holding the receipt request, promo packages, price, time, sku
/// prefix and per-sku USD prices.
/// </summary>
public class PersistedDataChangeInfoPurchase: PersistedDataChangeInfoBase {
	public IAPReceiptVerificationRequest _rvr;
	public string _promoId; // promo identifier (for promo purchases)
	public IAPPackageData[] _promoPackages;   // packages to be purchased
	public double _price;
	public DateTime _purchaseTime;
    public string _skuPrefix;
    public bool _forceVerificationFailure; // tell the verification service this receipt is to be treated as a failure case, regardless of whether or not validation succeeds (used by Library to run safety checks against Unity Purchasing)
    public Dictionary<string, float> _skuPricesUSD;

	public const string PURCHASE_SANDBOX_KEY = "PDCV_PURCHASE_SANDBOX";

	 const TrackingEventSub2 PURCHASE_EVENT_SUB2 = TrackingEventSub2.purchase;
	public PersistedDataChangeInfoPurchase() {
		_isAsync = true;
	}
	
	/// <summary>
	/// Built-in package table used when no other data is given; entries are not ordered by price,
	/// and the last one has the highest values.
	/// </summary>
	public static IAPPackageData[] _defaultPackages = new IAPPackageData[] {
	   new IAPPackageData(1,   15000000, 5.0f, 99.99f, 1500f),
	   new IAPPackageData(2,   7500000,  4.0f, 49.99f, 750f),
	   new IAPPackageData(3,   3000000,  3.0f, 19.99f, 160f),
	   new IAPPackageData(4,   1500000,  2.0f, 9.99f,  70f),
	   new IAPPackageData(5,   750000,   1.5f, 4.99f,  30f),
	   new IAPPackageData(6,   300000,   1.2f, 1.99f,  10f),
	   new IAPPackageData(7,   30000000, 6.0f, 199.99f, 3000f)
	};
	
    /// <summary>
    /// Returns the first package whose sku, baseSku or oldSku equals the given sku exactly, or null
    /// when none does.
    /// </summary>
    static IAPPackageData FindPackageForSku(string sku, string skuPrefix, IAPPackageData[] packageData) {
        for (int i = 0, count = packageData.Length; i < count; i++) {
            IAPPackageData pack = packageData[i];
            if ((pack.sku == sku) || (pack.baseSku == sku) || (pack.oldSku == sku)) {
                return packageData[i];
            }
        }
        return null;
    }

    // apply a new purchase (grant goods)
    public static void GiveGoodsForSku(string sku, string skuPrefix, Brain brain, DateTime purchaseTime, IAPPackageData[] packageData) {
        // The prefix is removed first, so packages are matched on the unprefixed sku.
        sku = FixSku(sku, skuPrefix);
		FC.Debug.LogFormat ("GiveGoodsForSku: {0}", sku);

        // A Promo sku reaches the default case below, so it grants nothing and logs an error.
        var skuType = GetSkuType(sku);

		double totalCredits = 0d;
		float vipPoints = 0f;
        switch(skuType) {
            case SkuType.Coin:
                IAPPackageData pack = FindPackageForSku(sku, skuPrefix, packageData);
                // An unknown coin sku returns before anything is granted, so neither vip points
                // nor credits are added.
                if (pack == null) {
                    FC.Debug.LogError("couldn't find package for " + sku);
                    return;
                }
                totalCredits = pack.FinalCoinAmount(brain._vipManagerModel);
                vipPoints = pack.vipPoints;
                break;
            case SkuType.BonusWheelRebuy:
                var skuPricesUSD = new Dictionary<string, float>();
                vipPoints = GetVipPointsForPromo(brain, sku, packageData, skuPricesUSD);
                PersistedDataChangeInfoBonusWheel.AdvanceOneDay(brain);
                break;
            default:
                FC.Debug.LogError("GiveGoodsForSku: Unsupported sku " + sku);
                return;
        }

        FC.Debug.LogFormat("GiveGoodsForSku: totalCredits({0}), vipPoints({1})", totalCredits, vipPoints);
        // Vip points are added with forceAdd only when VIP is supported; otherwise they are
        // dropped.
        if (brain._vipManagerModel.IsVipSupported()) {
            brain._vipManagerModel.AddPointsAndApplyMult(vipPoints, PURCHASE_EVENT_SUB2, purchaseTime, forceAdd: true);
        }
        // Credits are added only when non-zero, which skips the rebuy case where totalCredits
        // stays 0.
        if (Math.Abs(totalCredits) > 0.0) {
            brain._credits.AddCredits(totalCredits);
        }
    }

    enum SkuType {
        Coin,
        Promo,
        BonusWheelRebuy,
        Unknown
    }

    /// <summary>
    /// Order matters: "promo" is tested before "coin", so a sku such as "promo_coin_1" is classed
    /// as Promo.
    /// </summary>
    static SkuType GetSkuType(string sku) {
        if (sku.Contains("promo")) {
            return SkuType.Promo;
        }
        if (sku.Contains("coin")) {
            return SkuType.Coin;
        }
        if (sku.Contains("wheel_rebuy")) {
            return SkuType.BonusWheelRebuy;
        }
        return SkuType.Unknown;
    }


    /// <summary>
    /// Returns 0 when VIP is unsupported or the sku has no USD price; otherwise prices the purchase
    /// at a chosen package's points-per-dollar rate.
    /// </summary>
    public static float GetVipPointsForPromo(Brain brain, string sku, IAPPackageData[] packageData, Dictionary<string, float> skuPricesUSD) {
		if (!brain._vipManagerModel.IsVipSupported()) {
			return 0f;
		}

        float purchasePrice;
        if (!skuPricesUSD.TryGetValue(sku, out purchasePrice)) {
            return 0f;
        }
        // get the approximate vip point per dollar for the packageData under price
        IAPPackageData basePackage = null;
        // Each cheaper package overwrites the choice with the entry before it, so the last match
        // wins; with prices [10, 5] and a purchase of 7, only i=1 matches and the base is
        // packageData[0].
        for (int i = 0; i < packageData.Length; i++) {
            if (packageData[i].dollarPrice < purchasePrice) {
                if (i == 0) {
                    basePackage = packageData[0];
                }
				else {
					basePackage = packageData[i-1];
				}
            }
        }
        // When no package is cheaper, entry 5 is used, so the table needs at least six entries.
        if (basePackage == null) {
            basePackage = packageData[5];
        }

        // Example: a base of 100 points at 10 dollars gives 10 per dollar, so a 25-dollar purchase
        // yields 250 points.
        float vipPointsPerDollar = basePackage.vipPoints / basePackage.dollarPrice;
        return vipPointsPerDollar * purchasePrice;
    }

	/// <summary>
	/// Returns null on success or an error message, and sets data to null on any error.
	/// </summary>
	public static string UpdateCoinPackages(string skuPrefix, List<float> coinPurchaseData, out IAPPackageData[] data) {
		if (coinPurchaseData == null) {
			data = null;
			return "coin purchase data is null";
		}
        int lengthNonFacebookCanvas = 7 * 5;   // 5 coin packages and 2 variations under promo purchases
        int lengthFacebookCanvas = 6 * 5;      // 5 coin packages and 1 variation under promo purchases
        int length = coinPurchaseData.Count;
        // Only 35 or 30 values are accepted, giving 7 or 6 packages of 5 floats each.
        if ((coinPurchaseData == null) || ((length != lengthNonFacebookCanvas) && (length != lengthFacebookCanvas))) {
			data = null;
			return string.Format("wrong length of coinPurchaseData; expecting it to have {0} (for non-facebook canvas) or {1} (for facebook-canvas)", lengthNonFacebookCanvas, lengthFacebookCanvas);
		}

		length /= 5;
		data = new IAPPackageData[length];
		for (int i = 0; i < length; i++) {
			int offset = i * 5;
			// The first float of each group of five is cast to int; the other four are passed as
			// read.
			data[i] = new IAPPackageData((int)coinPurchaseData[0 + offset], coinPurchaseData[1 + offset], coinPurchaseData[2 + offset], coinPurchaseData[3 + offset], coinPurchaseData[4 + offset]);
			// The full sku is the given prefix followed by the package's baseSku.
			data[i].sku = skuPrefix + data[i].baseSku;
		}

		return null;
    }

    /// <summary>
    /// Strips the prefix from all three sku fields of the package in place.
    /// </summary>
    public static void FixIAPPackageData(IAPPackageData data, string prefix) {
        data.baseSku = FixSku(data.baseSku, prefix);
        data.oldSku = FixSku(data.oldSku, prefix);
        data.sku = FixSku(data.sku, prefix);
    }

	public static string FixSku(string sku, string prefix) {
		if (sku == null) {
			return null;
		}
		else {
			// Replace removes every occurrence of the prefix, not only a leading one; with prefix
			// "fb_", "fb_coin_1" becomes "coin_1".
			return (prefix.IsNotEmpty()) ? sku.Replace(prefix, string.Empty) : sku;
        }
    }
}
