/*
 * Lists each unclaimed gift when the window starts and collects them all with one button. Start
 * copies every unclaimed gift from FreeGiftManager into _gifts and adds a prize item for each
 * under _giftRoot. The collect button gives each listed gift onto the meter, empties the list,
 * saves when any gift was given, and hides the window. The list is filled only in Start.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The gift box: every free gift waiting for the player, collected all at once.
/// </summary>
public class GiftBoxWindow : FullScreenWindow
{
    public static GiftBoxWindow instance;

    public TreasurePrizeUguiLayout _giftPrefab;
    public Transform _giftRoot;

    private readonly List<FreeGifts> _gifts = new List<FreeGifts>();

    public override void Awake()
    {
        instance = this;
        base.Awake();
    }

    public override void Start()
    {
        base.Start();

        foreach (FreeGifts gift in FreeGiftManager.instance._freeGifts.Values)
        {
            if (!gift.claimed)
            {
                _gifts.Add(gift);
                if (_giftPrefab != null)
                {
                    TreasurePrizeUguiLayout item = Instantiate(_giftPrefab);
                    item.transform.SetParent(_giftRoot, false);
                    item.Init((TreasurePrizeType)gift.prizeId, (ulong)gift.quantity);
                }
            }
        }

        DoneLoading();
    }

    public void CollectButtonOnClick()
    {
        bool given = false;
        foreach (FreeGifts gift in _gifts)
        {
            // The |= keeps given true once any gift returns true, so a single save covers the
            // whole batch.
            given |= FreeGiftManager.instance.GiveGiftOntoMeter(gift, false);
        }
        // Clearing the list makes a second click give nothing more.
        _gifts.Clear();

        if (given)
        {
            DataPersister.instance.SaveData(true);
        }
        Hide();
    }
}
