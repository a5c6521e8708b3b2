// Stand-in for Prime31's Google billing event manager (Prime31.GoogleIABManager): the events that the
// store answers through, raised from a hidden object on a frame after the call, as the store's
// replies come in.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
    public class GoogleIABManager : MonoBehaviour
    {
        public static event Action billingSupportedEvent;
        /// <summary>
        /// This stub never raises billingNotSupportedEvent or queryInventoryFailedEvent, while
        /// Prime31 raises them when billing is missing or an inventory query fails.
        /// </summary>
        public static event Action<string> billingNotSupportedEvent;
        public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
        public static event Action<string> queryInventoryFailedEvent;
        public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
        public static event Action<GooglePurchase> purchaseSucceededEvent;
        public static event Action<string, int> purchaseFailedEvent;
        public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
        public static event Action<string> consumePurchaseFailedEvent;

        static GoogleIABManager _instance;
        readonly List<KeyValuePair<int, Action>> _replies = new List<KeyValuePair<int, Action>>();

        /// <summary>Runs the reply on a later frame than this one.</summary>
        static void Reply(Action reply)
        {
            if (_instance == null)
            {
                var go = new GameObject("GoogleIABManager");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<GoogleIABManager>();
            }
            _instance._replies.Add(new KeyValuePair<int, Action>(Time.frameCount, reply));
        }

        void Update()
        {
            var due = _replies.FindAll(r => r.Key < Time.frameCount);
            _replies.RemoveAll(r => r.Key < Time.frameCount);
            foreach (var reply in due)
                reply.Value();
        }

        internal static void BillingSupported()
        {
            Reply(() => billingSupportedEvent?.Invoke());
        }

        internal static void QueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
        {
            Reply(() => queryInventorySucceededEvent?.Invoke(purchases, skus));
        }

        internal static void PurchaseSucceeded(GooglePurchase purchase)
        {
            Reply(() =>
            {
                purchaseCompleteAwaitingVerificationEvent?.Invoke(purchase.originalJson, purchase.signature);
                purchaseSucceededEvent?.Invoke(purchase);
            });
        }

        internal static void PurchaseFailed(string error, int response)
        {
            Reply(() => purchaseFailedEvent?.Invoke(error, response));
        }

        internal static void ConsumePurchaseSucceeded(GooglePurchase purchase)
        {
            Reply(() => consumePurchaseSucceededEvent?.Invoke(purchase));
        }

        internal static void ConsumePurchaseFailed(string error)
        {
            Reply(() => consumePurchaseFailedEvent?.Invoke(error));
        }
    }
}
