// Stand-in for Prime31's Google Play billing plug-in (Prime31.GoogleIAB): a store that is reachable,
// lists every product it is asked about (at the price its id names: coin4_99 at $4.99), holds no
// purchases and answers every purchase unpaid through GoogleIABManager.purchaseFailedEvent. Only a
// test's own call to TestApprovePurchases lets purchases go through.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using UnityEngine;

namespace Prime31
{
    public static class GoogleIAB
    {
        const string NOT_PAID = "Purchase not completed: no payment was made.";
        // The store's own reply for a consume of something not owned.
        const string NOT_OWNED = "you cannot consume a project that has not been purchased or if you have not first queried your inventory to retreive the purchases.";

        const string DEFAULT_PRICE = "$0.99";

        /// <summary>Listed prices by product id; a product not in it is listed at the price its id names
        /// ("coin4_99" at $4.99), or at DEFAULT_PRICE when it names none.</summary>
        public static readonly Dictionary<string, string> skuPrices = new Dictionary<string, string>();

        static bool _logging;
        static bool _approvePurchases;
        // Purchases made (only when approved) and not yet consumed.
        static readonly List<GooglePurchase> _owned = new List<GooglePurchase>();

        /// <summary>For tests only: lets purchases from now on succeed (true) or answer unpaid again (false).</summary>
        public static void TestApprovePurchases(bool approve)
        {
            _approvePurchases = approve;
        }

        public static void enableLogging(bool shouldEnable)
        {
            _logging = shouldEnable;
        }

        public static void setAutoVerifySignatures(bool shouldVerify)
        {
            Log("setAutoVerifySignatures " + shouldVerify);
        }

        public static void init(string publicKey)
        {
            Log("init");
            GoogleIABManager.BillingSupported();
        }

        public static void queryInventory(string[] skus)
        {
            Log("queryInventory " + string.Join(",", skus));
            var listed = new List<GoogleSkuInfo>();
            foreach (string sku in skus)
            {
                string price;
                if (!skuPrices.TryGetValue(sku, out price))
                {
                    Match named = Regex.Match(sku, @"(\d+)_(\d\d)$");
                    price = named.Success ? "$" + named.Groups[1].Value + "." + named.Groups[2].Value : DEFAULT_PRICE;
                }
                listed.Add(new GoogleSkuInfo { productId = sku, price = price });
            }
            GoogleIABManager.QueryInventorySucceeded(new List<GooglePurchase>(_owned), listed);
        }

        public static void purchaseProduct(string sku, string developerPayload)
        {
            Log("purchaseProduct " + sku);
            if (!_approvePurchases)
            {
                GoogleIABManager.PurchaseFailed(NOT_PAID, 1);
                return;
            }
            if (_owned.Exists(p => p.productId == sku))
            {
                GoogleIABManager.PurchaseFailed("7:Item Already Owned", 7);
                return;
            }
            var purchase = new GooglePurchase
            {
                productId = sku,
                orderId = "TEST." + Guid.NewGuid().ToString("N"),
                purchaseToken = Guid.NewGuid().ToString("N"),
                developerPayload = developerPayload,
                purchaseState = GooglePurchase.GooglePurchaseState.Purchased,
            };
            purchase.originalJson = JsonConvert.SerializeObject(new { purchase.orderId, productId = sku, purchaseState = 0, developerPayload, purchase.purchaseToken });
            // No signing key here: the signature is a digest of the receipt, which no server key verifies.
            purchase.signature = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(purchase.originalJson)));
            _owned.Add(purchase);
            GoogleIABManager.PurchaseSucceeded(purchase);
        }

        public static void consumeProduct(string sku)
        {
            Log("consumeProduct " + sku);
            GooglePurchase purchase = _owned.Find(p => p.productId == sku);
            if (purchase == null)
            {
                GoogleIABManager.ConsumePurchaseFailed(NOT_OWNED);
                return;
            }
            _owned.Remove(purchase);
            GoogleIABManager.ConsumePurchaseSucceeded(purchase);
        }

        static void Log(string message)
        {
            if (_logging)
                Debug.Log("GoogleIAB: " + message);
        }
    }
}
