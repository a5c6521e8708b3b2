using UnityEngine;
using System;

using Random = UnityEngine.Random;

// Simple class to hold sku information
[System.Serializable]
public class IAPPackageData : IEquatable<IAPPackageData>
{
    /// <summary>
    /// Each package has a type, and there may be more than one package of each type.
    /// </summary>
    public int packageType; // Each package has a type,and there may be more than one of each package

    public double finalCreditAmount; //For display only
    public double baseCreditAmount; // Amount of credits in the package
    public float percentBonus; // each package also has a percent bonus for buying it
    public float percentSaleBonus; // each package also has a percent sale bonus for buying it
    public float percentDiscount; // package can also be discounted
    public float dollarPrice; // each package has a dollar price
    public float oldDollarPrice; // the full dollar price of a package before it was discounted
    public string sku; // actual sku id
    public string oldSku; // for discounted packages, holds the sku of the old package
    public string baseSku; // for non-discounted packages, holds base sku of the package
    public float vipPoints;
    // Here are the different tags a package can have (at the moment)
    public bool hotTag;
    public bool bestValueTag;
    public bool noMultiplier = false;
    
    /// <summary>
    /// Default constructor
    /// </summary>
    public IAPPackageData()
    {
    }

    /// <summary>
    /// This is for IAP store data where we calculate the amount
    /// of coins on the device.
    /// </summary>
    /// <param name="PackageType"></param>
    /// <param name="BaseCreditAmount"></param>
    /// <param name="PercentBonus"></param>
    /// <param name="DollarPrice"></param>
    /// <param name="VipPoints"></param>
    /// <param name="PercentSaleBonus"></param>
    public IAPPackageData(int PackageType, float BaseCreditAmount, float PercentBonus, float DollarPrice, float VipPoints, bool noMultiplier = false, float PercentSaleBonus = 0)
    {
        packageType = PackageType;
        baseCreditAmount = BaseCreditAmount;
        percentBonus = PercentBonus;
        dollarPrice = DollarPrice;
        percentSaleBonus = PercentSaleBonus;

        // The SKU comes from the whole-dollar part of the price, so 4.99 gives "coin4_99". Any two
        // prices with the same floor share a SKU.
        int dollarAmount = Mathf.FloorToInt(DollarPrice);
        baseSku = String.Format("coin{0}_99", dollarAmount);
        sku = "" + baseSku;
        vipPoints = VipPoints;
    }

    /// <summary>
    /// This constructor uses prices from the play store to populate itself
    /// Generally used for promotions
    /// </summary>
    public IAPPackageData(double coinAmount, string promoSku, float vipPointsLocal)
    {
        // Promo packages use fixed coins and never apply VIP or sale multipliers, because
        // noMultiplier is set.
        packageType = 0;
        baseCreditAmount = coinAmount;
        percentBonus = 0;
        percentSaleBonus = 0;
        percentDiscount = 0;
        finalCreditAmount = coinAmount;
        dollarPrice = IAPManager.instance.GetUsdPriceForSku(promoSku);
        oldDollarPrice = dollarPrice;
        percentSaleBonus = 0;
        baseSku = promoSku;
        sku = "" + baseSku;
        oldSku = sku;
        // A positive vipPointsLocal wins; zero or a negative value falls back to the store's value
        // for the SKU.
        vipPoints = vipPointsLocal > 0 ? vipPointsLocal : IAPManager.instance.GetVipPointsForSku(Brain.instance, promoSku);
        noMultiplier = true;
    }

    public override string ToString()
    {
        return string.Format("{0:N0} {1:N0} {2} {3}",
            baseCreditAmount,
            finalCreditAmount,
            sku,
            vipPoints);
    }

    /// <summary>
    /// The bonus values are factors, not additions, so total = base * (bonus + saleBonus) * (1 +
    /// vip). For example, 1000 * (1.5 + 0) * 1.2 = 1800. Scaling by 1000 before the ulong cast
    /// truncates the result to three decimals; a negative product would not survive the cast.
    /// </summary>
    public double FinalCoinAmount(VipManagerModel model)
    {
        if (noMultiplier)
        {
            return finalCreditAmount;
        }

        float totalBonus = (percentBonus * (1 + model.GetCurrentCoinPackageMultiplier())) + (percentSaleBonus * (1 + model.GetCurrentCoinPackageMultiplier()));
        totalBonus *= 1000;
        ulong calcTotal = (ulong) (baseCreditAmount * totalBonus);
        return calcTotal / 1000d;
    }

    public float GetFinalVIPPointsAmount()
    {
        if (noMultiplier)
        {
            return vipPoints;
        }
        else
        {
            return vipPoints * Brain.instance._vipManagerModel.GetCurrentVipPointMultiplier();
        }
        
    }

    // gets a coin package without sale/vip point multipliers
    public double GetRawFinalCoinAmount()
    {
        return baseCreditAmount * percentBonus;
    }

    // Takes a final coin amount and figures out how much was mined by the value add sale multiplier
    // ONLY APPLIES TO value add sales
    public double GetValueAddCoinAmount()
    {
        double raw = GetRawFinalCoinAmount();
        double afterSale = raw * percentSaleBonus;
        return afterSale - raw;
    }

    // Takes a final coin amount and figures out how much was mined by the vip multiplier
    public double GetVipAddCoinAmount (VipManagerModel model)
    {
        double raw = GetRawFinalCoinAmount ();
        double afterVip = (1 + model.GetCurrentCoinPackageMultiplier()) * raw;
        return afterVip - raw;
    }
    
    public override int GetHashCode()
    {
        // XOR makes equal fields cancel. This stays consistent with Equals, which compares the
        // same fields; hotTag, bestValueTag, finalCreditAmount and noMultiplier are in neither.
        return packageType ^
            baseCreditAmount.GetHashCode() ^
            percentBonus.GetHashCode() ^
            percentSaleBonus.GetHashCode() ^
            percentDiscount.GetHashCode() ^
            dollarPrice.GetHashCode () ^
            oldDollarPrice.GetHashCode () ^
            (sku == null ? 0 : sku.GetHashCode()) ^
            (oldSku == null ? 0 : oldSku.GetHashCode()) ^
            (baseSku == null ? 0 : baseSku.GetHashCode()) ^
            vipPoints.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        // Check for null values and compare run-time types.
        if (obj == null || GetType() != obj.GetType())
            return false;
        
        IAPPackageData temp = (IAPPackageData)obj;
        return Equals(temp);
    }

    public bool Equals(IAPPackageData data)
    {
        if(data == null) 
        {
            return false;
        }
        
        return data.packageType == packageType &&
            data.baseCreditAmount == baseCreditAmount &&
            data.percentBonus == percentBonus &&
            data.percentSaleBonus == percentSaleBonus &&
            data.percentDiscount == percentDiscount &&
            data.dollarPrice == dollarPrice &&
            data.oldDollarPrice == oldDollarPrice &&
            string.Equals(data.sku, sku) &&
            string.Equals(data.oldSku, oldSku) &&
            string.Equals(data.baseSku, baseSku) &&
            data.vipPoints == vipPoints;
    }
}
