/*
 * Holds persisted per-player settings, counters and timestamps, and stages purchase tracking
 * events until an order is both processed and verified. Each order id maps to a storage entry with
 * the event and two flags. NewOrder stores the event, while OrderProcessed and ReceiptVerified
 * each set one flag. The event is uploaded and removed once both flags are set, in either order.
 * ClearOld uploads entries older than five minutes with their unconfirmed parts zeroed, and drops
 * those entries together with any that hold no event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PersistedDataLog
{
    public int debugPageIndex = 0;
    public int numActions;
    public int fileId;
    public int version;
    public bool playedTournament;
    public bool seenTournamentUnlockedDialog;
    public bool notifications = true;
    public bool seenAgeGateScreen = true;
    public DateTime canSelectAgeAgainTime = new DateTime();   
    public int defaultTournamentLevel = 7;
    public DateTime fbConxNextTime = DateTime.MinValue;
    public int fbTries;

    public Dictionary<string, DateTime> seenPromoLog = new Dictionary<string, DateTime>();          // promoGuid -> first time i see this promo (starting to show or doshow segment promo)
    public Dictionary<string, PersistedDataLog.SegmentBlock> promoSegmentBlocks = new Dictionary<string, SegmentBlock>();       // segment -> {go datetime, promo id}
    public Dictionary<string, int> shownPromoLog = new Dictionary<string, int>();       // type -> times shown. used for frequency capping.

    public int serverTypeOverride = 3;

    public int incPuSeenCount;

    public int nextOptionalVersionForDialog;
    public DateTime incPuSeenTime = DateTime.MinValue;
    public IncentivizedPush.IncentivizedPushStatus incPuStatus;

    public string firstName;
    public Dictionary<string, int> betAmounts = new Dictionary<string, int>();

    public double lastBetAmount;
    public string lastSlotMachine;

    public DateTime nextDauDate;        // determines what date we can send dau. so we don't over send it.

    public int memoryWarnings = 0;
    public DateTime lastReviewAppTime;  // last time we requested a review so we know if do it again.
    public int currentReviewAppInterval;
    public int stopPopUpReviewThisVersion;
    public DateTime lastVipSyncShown;
    public int numVipSyncShown;

    public DateTime lastVipDecayShown;

    public bool allThemesUnlocked;

    public List<WinNotif> winNotifs;

    public Dictionary<string, double> jackpotAmounts = new Dictionary<string, double>();
    public Dictionary<string, string> jackpotThemeToKey = new Dictionary<string, string>();

    public int winNotifTier;
    public DateTime newestWinNotifTimestamp = new DateTime(); 
    public float llt;
    public float lltsmr;
    public float lltsmab;
    public MemoryTier mt;
    public int piggyBankBreaksSincePopup;
    public DateTime lastTierReset;
    public DateTime piggyBankLastPopupTime = new DateTime();

    public bool seenTournamentIdentity;
    public DateTime lastTimeShownTornamentIdentity;

    public Dictionary<string, PurchaseTrackingEventStorage> _pendingIapEvents = new Dictionary<string, PurchaseTrackingEventStorage>();

    /// <summary>
    /// if the data and log were properly loaded, then this returns the instance,
    /// otherwise the method will return null.
    /// </summary>
    public static PersistedDataLog GetLog()
    {
        if (DataPersister.instance != null
            && DataPersister.instance._log != null)
        {
            return DataPersister.instance._log;
        }

        return null;
    }

    /// <summary>
    /// Gets or creates the entry for orderId, recreating the dictionary if it loaded as null. A
    /// non-null event replaces the stored one and gets server time if its date is unset. A null
    /// event keeps whatever is stored, which ReceiptVerified relies on.
    /// </summary>
    private PersistedDataLog.PurchaseTrackingEventStorage PurchaseTracking_Insert(string orderId, TrackingEvent te)
    {
        if (_pendingIapEvents == null)
        {
            _pendingIapEvents = new Dictionary<string, PurchaseTrackingEventStorage>();
        }
        
        PurchaseTrackingEventStorage drawer;
        if (!_pendingIapEvents.TryGetValue(orderId, out drawer))
        {
            drawer = new PurchaseTrackingEventStorage();
            _pendingIapEvents.Add(orderId, drawer);
        }
        
        if (te != null)
        {
            if (!te.date.IsSet())    // set the date because according to our docs, every event date needs to be set.
            {
                te.date = ServerTimeManager.instance.GetServerTimeUtcNow(true);
            }
            drawer._tracking = te;
        }
        return drawer;
    }

    internal void PurchaseTracking_NewOrder(string orderId, TrackingEvent te)
    {
        var drawer = PurchaseTracking_Insert(orderId, te);
        FC.Debug.Log($"PurchaseTracking_NewOrder: {orderId}");
        drawer._tracking = te;
    }

    internal void PurchaseTracking_OrderProcessed(string orderId, TrackingEvent te)
    {
        FC.Debug.Log($"PurchaseTracking_OrderProcessed: {orderId}");
        // With no order id, nothing is stored and the event is sent at once as processed but
        // unverified, so its usd is zeroed.
        if (orderId.IsEmpty())
        {
            // for generating test gems (aka no real orderId), create a separate temporary storage and then remove it.
            var tempDrawer = new PurchaseTrackingEventStorage();
            tempDrawer._tracking = te;
            tempDrawer._verified = false;
            tempDrawer._processed = true;
            PurchaseTracking_SendEvent(null, tempDrawer, false, false);
            return;
        }
        var drawer = PurchaseTracking_Insert(orderId, te);
        drawer._processed = true;
        // Uploads and removes only if the receipt was already verified. Otherwise the entry waits
        // for ReceiptVerified or ClearOld.
        PurchaseTracking_SendEvent(orderId, drawer, true, true);
    }

    internal void PurchaseTracking_ReceiptVerified(string orderId)
    {
        // Passing null keeps the event stored by NewOrder. If none was stored, the entry holds a
        // null event, SendEvent returns without uploading, and ClearOld later removes it.
        var drawer = PurchaseTracking_Insert(orderId, null);
        FC.Debug.Log($"PurchaseTracking_ReceiptVerified: {orderId}");
        drawer._verified = true;
        PurchaseTracking_SendEvent(orderId, drawer, true, true);
    }

    internal void PurchaseTracking_ClearOld()
    {
        // Without server time the age check cannot be made, so nothing is cleared.
        if (_pendingIapEvents == null ||
            ServerTimeManager.instance == null ||
            !ServerTimeManager.instance._hasServerTime)
        {
            return;
        }


        // Ids are collected and removed after the loop, because removing from a Dictionary while
        // enumerating it throws.
        List<string> deadIds = null;
        foreach (var kvp in _pendingIapEvents)
        {
            var drawer = kvp.Value;
            var id = kvp.Key;
            var now = ServerTimeManager.instance.GetServerTimeUtcNow();

            if (drawer._tracking == null)
            {
                if (deadIds == null)
                {
                    deadIds = new List<string>();
                }
                deadIds.Add(kvp.Key);
                continue;
            }

            // Stamping an unset date with now makes that entry's five-minute wait start from this
            // pass.
            if (!drawer._tracking.date.IsSet())    // set the date because according to our docs, every event date needs to be set.
            {
                drawer._tracking.date = ServerTimeManager.instance.GetServerTimeUtcNow(true);
            }

            // An event dated six minutes before server now exceeds 5, is sent without removal
            // here, and is removed after the loop. One dated four minutes back stays.
            if (now.Subtract(drawer._tracking.date.ToUniversalTime()).TotalMinutes > 5)
            {
                if (deadIds == null)
                {
                    deadIds = new List<string>();
                }
                deadIds.Add(kvp.Key);
                PurchaseTracking_SendEvent(id, drawer, false, false);
            }
        }

        if (deadIds != null)
        {
            for (int i = 0, iMax = deadIds.Count; i < iMax; ++i)
            {
                FC.Debug.Log($"PurchaseTracking_ClearOld: {deadIds[i]}");
                _pendingIapEvents.Remove(deadIds[i]);
            }
        }
    }

    /// <summary>
    /// When ifCompleted is set, nothing is sent until both flags are set. An unverified event goes
    /// out with usd 0, and an unprocessed one with every source value 0, so only confirmed parts
    /// are counted. remove only applies when orderId is not empty.
    /// </summary>
    private void PurchaseTracking_SendEvent(string orderId, PurchaseTrackingEventStorage t, bool ifCompleted, bool remove)
    {
        if (ifCompleted)
        {
            if (!t._processed || !t._verified)
            {
                return;
            }
        }
        
        var te = t._tracking;
        if (te == null)
        {
            return;
        }

        if (!t._verified)
        {
            te.usd = 0;
        }
        if (!t._processed)
        {
            te.key_source = 0;
            te.coin_source = 0;
            te.exp_source = 0;
            te.tournament_gems_source = 0;
            te.vip_exp_source = 0;
        }
        
        FC.Debug.LogFormat("PurchaseTracking_SendEvent: {0} => {1}", orderId, t);

        TrackingEngine.UploadEvent(te, true);
        
        if (remove
            && orderId.IsNotEmpty())
        {
            _pendingIapEvents.Remove(orderId);
        }
    }
    
    public class SegmentBlock
    {
        public DateTime dt;
        public string id;       // the promo id
    }
    
    /// <summary>
    /// Per-order staging entry. Its two flags record which confirmations have arrived for the
    /// stored event.
    /// </summary>
    public class PurchaseTrackingEventStorage
    {
        public bool _processed;
        public bool _verified;
        public TrackingEvent _tracking;

        public override string ToString()
        {
            var dt = _tracking == null ? "null" : _tracking.date.ToUniversalTime().ToString();
            var sku = _tracking == null ? "null" : _tracking.sku;
            return string.Format("processed={0}, verified={1}, date={2}, sku={3}", _processed, _verified, dt, sku);
        }
    }
}
