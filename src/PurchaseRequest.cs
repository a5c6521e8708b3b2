/// <summary>
/// What IAPManager.Purchase asks the store for: the sku, and the prize and amount the purchase is
/// expected to give (0 when the window that grants it works the amount out itself).
/// </summary>
public class PurchaseRequest
{
    public string _sku;
    public TreasurePrizeType _prizeType;
    public double _amount;

    public PurchaseRequest(string sku, TreasurePrizeType prizeType = TreasurePrizeType.None, double amount = 0)
    {
        _sku = sku;
        _prizeType = prizeType;
        _amount = amount;
    }
}
