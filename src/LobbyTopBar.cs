using UnityEngine;
using DG.Tweening;

/// <summary>
/// The bar at the top of the lobby and the machines: credit balance, options, VIP and back
/// buttons, and the anchors (_uiSlots) that CustomUILayout moves its pieces between.
/// </summary>
public class LobbyTopBar : MonoBehaviour
{
    private const float SLIDE_TIME = 0.5f;

    public static LobbyTopBar instance;

    public tk2dFcButtonWrapper[] _buttons;
    public tk2dFcButtonWrapper _backButton;
    public Transform[] _uiSlots;
    public Transform _vipButton;
    public Transform _optionsButton;
    public CreditBalance _creditBalance;
    public NotificationBadge _supportBadge;
    public Canvas _canvas;

    /// <summary>
    /// Shown only in the lobby, only in a machine, and only for admins.
    /// </summary>
    public GameObject[] _lobbyObjects;
    public GameObject[] _slotMachineObjects;
    public GameObject[] _debugButtons;

    /// <summary>
    /// Folded away while the lobby shows.
    /// </summary>
    public Transform[] _collapsingObjects;

    /// <summary>
    /// Where the bar goes when hidden, from where it shows.
    /// </summary>
    public Vector3 _hiddenOffset = new Vector3(0f, 200f, 0f);
    public int _sortingOrderAboveBlack = 100;

    private Vector3 _shownPosition;
    private int _sortingOrder;
    private bool _slotMachineCallbacksAdded;

    private void Awake()
    {
        instance = this;
        _shownPosition = transform.localPosition;
        _sortingOrder = _canvas.sortingOrder;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// The back button goes while free spins run, since the lobby cannot be entered then.
    /// </summary>
    public void AddSlotMachineCallbacks()
    {
        if (_slotMachineCallbacksAdded)
        {
            return;
        }

        _slotMachineCallbacksAdded = true;
        SlotMachine.instance.OnStartFreeSpins += numFreeSpins => _backButton.Show(false, 0.25f);
        SlotMachine.instance.OnEndFreeSpins += payout => _backButton.Show(true, 0.25f);
    }

    public void SetupForLobby(bool immediately)
    {
        SetObjectsActive(_lobbyObjects, true);
        SetObjectsActive(_slotMachineObjects, false);
    }

    public void SetupForSlots(bool animate)
    {
        SetObjectsActive(_lobbyObjects, false);
        SetObjectsActive(_slotMachineObjects, true);
        RunCollapseAnimation(animate ? SLIDE_TIME : 0f, false);
    }

    public void EnableDebugButtons(bool enable)
    {
        SetObjectsActive(_debugButtons, enable && DataPersister.IsAdmin);
    }

    /// <summary>
    /// Folds the collapsing pieces away over time seconds.
    /// </summary>
    public void RunCollapseAnimation(float time)
    {
        RunCollapseAnimation(time, true);
    }

    private void RunCollapseAnimation(float time, bool collapse)
    {
        Vector3 scale = collapse ? new Vector3(1f, 0f, 1f) : Vector3.one;
        foreach (Transform t in _collapsingObjects)
        {
            DOTween.Kill(t);
            if (time <= 0f)
            {
                t.localScale = scale;
            }
            else
            {
                t.DOScale(scale, time).SetEase(Ease.OutCubic);
            }
        }
    }

    public void Show(bool immediately)
    {
        Move(_shownPosition, immediately);
    }

    public void Hide(bool immediately)
    {
        Move(_shownPosition + _hiddenOffset, immediately);
    }

    private void Move(Vector3 position, bool immediately)
    {
        DOTween.Kill(transform);
        if (immediately)
        {
            transform.localPosition = position;
        }
        else
        {
            transform.DOLocalMove(position, SLIDE_TIME).SetEase(Ease.OutCubic);
        }
    }

    /// <summary>
    /// Puts the bar over the black background (so it still shows over a window) or back under it;
    /// with withButtons its buttons stay usable over it.
    /// </summary>
    public void MoveAboveBlack(bool above, bool withButtons)
    {
        _canvas.sortingOrder = above ? _sortingOrderAboveBlack : _sortingOrder;
        if (above && withButtons)
        {
            foreach (tk2dFcButtonWrapper button in _buttons)
            {
                button.Enabled = true;
            }
        }
    }

    // The bar's options and back buttons (wired in its view) go to the UiManager.
    private void OptionsButtonPressed()
    {
        UiManager.instance.OptionsButtonPressed();
    }

    private void BackButtonPressed()
    {
        UiManager.instance.BackButtonPressed();
    }

    // Its VIP and buy-coins buttons open the VIP window and the coin store, grown out of the button.
    private void VipButtonPressed()
    {
        UiManager.instance.ShowVIPMainWindow(_vipButton);
    }

    private void BuyCoinsButtonPressed()
    {
        UiManager.instance.AddCreditsButton(_creditBalance.transform);
    }

    public void UpdateCustomerSupportBadgeCount()
    {
        _supportBadge.SetBadgeNumber(FCHelpshift.instance._support.getNotificationCount(true));
    }

    private static void SetObjectsActive(GameObject[] objects, bool active)
    {
        foreach (GameObject go in objects)
        {
            go.SetActive(active);
        }
    }
}
