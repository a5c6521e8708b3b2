// Stand-in for Prime31's Google billing data (Prime31.GooglePurchase, Prime31.GoogleSkuInfo): a
// purchase as the store reports it, and a product listing with its price.
namespace Prime31
{
    public class GooglePurchase
    {
        public enum GooglePurchaseState
        {
            Purchased,
            Canceled,
            Refunded
        }

        public string productId;
        public string orderId;
        public string purchaseToken;
        public string developerPayload;
        public GooglePurchaseState purchaseState;
        public string originalJson;
        public string signature;
    }

    public class GoogleSkuInfo
    {
        public string productId;
        public string price;
    }
}
