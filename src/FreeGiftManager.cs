using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's free gifts from the server (admin, promo, tournament and mystery gifts): RemoteSaves hands
/// over each answer of the free-gift route, the gift box and the mystery gift window give them, and
/// each is claimed once (its guid goes into PersistedData.claimedGifts and the server is told).
/// </summary>
public class FreeGiftManager : MonoBehaviour
{
    public static FreeGiftManager instance;

    /// <summary>
    /// Gifts waiting to be given, by gift guid; tournament gifts go to the tournament's listeners.
    /// </summary>
    public Dictionary<string, FreeGifts> _freeGifts = new Dictionary<string, FreeGifts>();

    /// <summary>
    /// Mystery gifts waiting, by gift guid: kept apart, for the machine offers them after a level-up (MysteryGiftWindow).
    /// </summary>
    public Dictionary<string, FreeGifts> _mysteryGifts = new Dictionary<string, FreeGifts>();

    private event Action<FreeGiftResponse> _onGotTournamentGifts;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// The game is loaded: ask the server for gifts now rather than at the next check.
    /// </summary>
    public void Init()
    {
        RemoteSaves.instance._nextGiftCheckTime = 0;
    }

    public void AddGotTournamentGiftsCallback(Action<FreeGiftResponse> cb)
    {
        _onGotTournamentGifts -= cb;
        _onGotTournamentGifts += cb;
    }

    /// <summary>
    /// An answer of the server's free-gift route. Gifts not yet claimed are kept; tournament gifts not yet
    /// claimed go to the tournament callbacks with the answer's tournament scores each time (the tournament
    /// keeps each once), so those that came before a callback was added reach it with the next answer.
    /// </summary>
    public void GotFreeGifts(FreeGiftResponse response)
    {
        if (response == null || response.freeGifts == null)
        {
            return;
        }

        var newTournamentGifts = new List<FreeGifts>();
        foreach (FreeGifts gift in response.freeGifts)
        {
            if (!IsGiftClaimable(gift, false) || _freeGifts.ContainsKey(gift.giftGuid) || _mysteryGifts.ContainsKey(gift.giftGuid))
            {
                continue;
            }

            if (gift.isTournament)
            {
                newTournamentGifts.Add(gift);
            }
            else if (gift.giftSource == MysteryGiftWindow.GIFT_SOURCE)
            {
                _mysteryGifts.Add(gift.giftGuid, gift);
            }
            else
            {
                _freeGifts.Add(gift.giftGuid, gift);
            }
        }

        FC.Debug.Log(string.Format("FreeGiftManager: {0} gifts waiting, {1} tournament gifts", _freeGifts.Count, newTournamentGifts.Count));

        if (newTournamentGifts.Count > 0 && _onGotTournamentGifts != null)
        {
            _onGotTournamentGifts(new FreeGiftResponse { freeGifts = newTournamentGifts, json = response.json });
        }
    }

    /// <summary>
    /// False for a gift already claimed here or in an earlier session.
    /// </summary>
    public bool IsGiftClaimable(FreeGifts gift, bool log)
    {
        bool claimable = gift != null && !string.IsNullOrEmpty(gift.giftGuid) && !gift.claimed && !Brain.instance._pd.claimedGifts.Contains(gift.giftGuid);
        if (!claimable && log)
        {
            FC.Debug.Log("FreeGiftManager: gift not claimable: " + gift);
        }
        return claimable;
    }

    /// <summary>
    /// Gives a waiting gift's prize and claims it; false (and nothing given) if it was claimed already.
    /// </summary>
    public bool GiveGift(FreeGifts gift, bool save = true)
    {
        if (!IsGiftClaimable(gift, true))
        {
            return false;
        }

        ulong quantity = gift.quantity;
        Brain brain = Brain.instance;
        switch ((TreasurePrizeType)gift.prizeId)
        {
            case TreasurePrizeType.CoinVariableAmount:
                brain._credits.AddCredits(quantity);
                break;
            case TreasurePrizeType.ExperienceVariableAmount:
                brain._xp.AddExperienceRaw(quantity, true);
                break;
            case TreasurePrizeType.VIPPoints:
                brain._vipManagerModel.AddPointsNoMult(quantity, TrackingEventSub2.gift, ServerTimeManager.instance.GetServerTimeUtcNow(), true);
                break;
            case TreasurePrizeType.Key:
                brain._keyManager.AddKeys((int)quantity, true);
                break;
            default:
                // Dropped as claimed, so it does not come back every time the gifts are shown.
                FC.Debug.LogError("FreeGiftManager: unknown prize in gift " + gift);
                gift.ClaimGiftComplete(false, save);
                return false;
        }

        gift.ClaimGiftComplete(true, save);
        return true;
    }

    /// <summary>
    /// Gives the gift as GiveGift does; a gift of coins then counts up on the credits meter.
    /// </summary>
    public bool GiveGiftOntoMeter(FreeGifts gift, bool save = true)
    {
        if (!GiveGift(gift, save))
        {
            return false;
        }
        if ((TreasurePrizeType)gift.prizeId == TreasurePrizeType.CoinVariableAmount)
        {
            CreditBalance.instanceTotalCredits.AddCredits(gift.quantity, false, true, CreditBalanceModel.Giver.Other);
        }
        return true;
    }

    /// <summary>
    /// The server keeps claims by gift guid: a promo's own gift ("new") and a progressive gift's
    /// amount are claimed the same way.
    /// </summary>
    public void ClaimFreeGiftOnServer(string giftGuid, ulong amount, string tag)
    {
        FC.Debug.Log(string.Format("FreeGiftManager: claiming {0} on the server (amount {1}, tag {2})", giftGuid, amount, tag));
        RemoteSaves.instance.ClaimFreeGift(giftGuid);
    }

    /// <summary>
    /// A tournament gift is held by the tournament's listener, not here: nothing is left to settle.
    /// </summary>
    public void ClaimTournamentGift(FreeGifts gift)
    {
    }

    /// <summary>
    /// A gift made on this device only (never on the server) is simply dropped once claimed.
    /// </summary>
    public void RemovePendingClientGift(FreeGifts gift)
    {
        _freeGifts.Remove(gift.giftGuid);
    }
}
