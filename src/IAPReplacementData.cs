/// <summary>
/// Describes a change to one SKU: either a replacement SKU with its price strings and discount, or
/// a percentage coin increase. Both forms carry a VIP point factor, which defaults to 1.
/// </summary>
public class IAPReplacementData
{
    public string skuToReplace;
    public string originalPrice;

    public string newSku;
    public string newPrice;
    public string percentDiscount;

    /// <summary>
    /// Left at zero by the price constructor.
    /// </summary>
    public float percentCoinIncrease;
    
    public float percentVipPointIncrease;

    public IAPReplacementData(
        string SkuToReplace,
        string OriginalPrice, 
        string NewSku, 
        string NewPrice, 
        string PercentDiscount,
        float PercentVipPointIncrease = 1)
    {
        skuToReplace = SkuToReplace;
        originalPrice = OriginalPrice;
        newSku = NewSku;
        newPrice = NewPrice;
        percentDiscount = PercentDiscount;
        percentVipPointIncrease = PercentVipPointIncrease;
    }

    /// <summary>
    /// The price and new SKU strings stay null on this path.
    /// </summary>
    public IAPReplacementData(
        string SkuToReplace,
        float PercentCoinIncrease,
        float PercentVipPointIncrease = 1)
    {
        skuToReplace = SkuToReplace;
        percentCoinIncrease = PercentCoinIncrease;
        percentVipPointIncrease = PercentVipPointIncrease;
    }
}
