using System.Collections;
using UnityEngine;

/// <summary>
/// The machine's notice that a mystery gift is waiting: a slider at the settings' height that opens
/// the mystery gift window when tapped, and slides away after a while.
/// </summary>
public class MysteryGiftNotifManager : MonoBehaviour
{
    private static MysteryGiftNotifManager _instance;

    public RectTransform _slider;
    public float _showTime = 5f;

    void Awake()
    {
        _instance = this;
        _slider.gameObject.SetActive(false);
    }

    public static void Show()
    {
        if (_instance == null || MysteryGiftWindow.GetWaitingGift() == null)
        {
            return;
        }

        _instance.StopAllCoroutines();
        _instance.StartCoroutine(_instance.ShowCor());
    }

    IEnumerator ShowCor()
    {
        _slider.anchoredPosition = new Vector2(_slider.anchoredPosition.x, GameSettings.instance._mysteryGiftSliderYPos);
        _slider.gameObject.SetActive(true);
        yield return new WaitForSeconds(_showTime);
        _slider.gameObject.SetActive(false);
    }

    public void OpenButtonOnClick()
    {
        StopAllCoroutines();
        _slider.gameObject.SetActive(false);
        UiManager.instance.MysteryGiftButtonPressed();
    }
}
