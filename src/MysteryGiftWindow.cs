using UnityEngine;

/// <summary>
/// A mystery gift is a free gift from the server marked with the "mystery" source; it is offered in
/// the machine after a level-up, in this window. _finished stays false while the window that
/// TryShowForCollecting opened is up, so the spin's end waits for it.
/// </summary>
public class MysteryGiftWindow : FullScreenWindow
{
    public const string GIFT_SOURCE = "mystery";

    public static bool _finished = true;

    public TreasurePrizeUguiLayout _prize;

    private FreeGifts _gift;

    /// <summary>
    /// The first mystery gift not claimed yet, or null.
    /// </summary>
    public static FreeGifts GetWaitingGift()
    {
        if (FreeGiftManager.instance == null)
        {
            return null;
        }

        foreach (FreeGifts gift in FreeGiftManager.instance._mysteryGifts.Values)
        {
            if (!gift.claimed)
            {
                return gift;
            }
        }
        return null;
    }

    public static bool WillShow()
    {
        return GetWaitingGift() != null && !string.IsNullOrEmpty(GameSettings.instance._footprint.mysteryGiftWindow);
    }

    public static bool TryShowForCollecting()
    {
        if (!WillShow() || !UiManager.instance.TryShowingFullscreenWindow())
        {
            return false;
        }

        _finished = false;
        AsynchronousLoadingManager._instance.RequestGameObjectLoad(GameSettings.instance._footprint.mysteryGiftWindow, true, delegate(GameObject go)
        {
            if (go == null)
            {
                _finished = true;
                UiManager.instance._inStateTransition = false;
            }
        });
        return true;
    }

    public override void Start()
    {
        base.Start();

        _gift = GetWaitingGift();
        if (_gift != null && _prize != null)
        {
            _prize.Init((TreasurePrizeType)_gift.prizeId, (ulong)_gift.quantity);
        }

        DoneLoading();
    }

    public void CollectButtonOnClick()
    {
        if (_gift != null)
        {
            FreeGiftManager.instance.GiveGiftOntoMeter(_gift);
            _gift = null;
        }
        Hide();
    }

    protected override void BeforeClose()
    {
        _finished = true;
    }
}
