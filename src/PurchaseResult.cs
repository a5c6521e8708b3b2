/// <summary>
/// What a paid purchase gave: the coins credited, the VIP points added and the package bought;
/// the post-purchase dialog shows it.
/// </summary>
public class PurchaseResult
{
    public VipManagerModel.AddPointsResult _vipPoints;
    public double _coinsAmount;
    public IAPPackageData _package;
}
