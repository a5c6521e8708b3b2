using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The big win message: after a short delay the machine's skin shows the label for the size of the
/// win and counts the amount up, then stays a moment (and while the win sound plays) and goes. A
/// tap skips to the end of the count, or closes it. The spin flow waits while it blocks.
/// </summary>
public class BigWinText : MonoBehaviour
{
    public enum BigWinType
    {
        Big,
        Mega,
        Epic
    }

    public static BigWinText instance;

    /// <summary>
    /// Asked before the message plays the big win sound itself; a listener that plays its own says no.
    /// </summary>
    public event Func<bool> ShouldPlayBigWinSound;
    public event Action OnStopScoreAnimation;
    public event Action OnUserClicked;

    public float _showDelay = 0.5f;
    public float _holdTime = 2f;
    public float _hideTime = 0.5f;

    [HideInInspector]
    public bool _isBlockingFlow;
    [HideInInspector]
    public bool _interrupted;
    [HideInInspector]
    public BigWinTextSkin _customBigWinSkin;
    [HideInInspector]
    public BigWinTextSkin _currentBigWin;

    private IEnumerator _showCor;
    private bool _counting;
    private bool _closeRequested;
    private float _soundEndTime;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// The skin the machine's messages use, a view by name; none without a name.
    /// </summary>
    public void SetCustomBigWinSkin(string skinName)
    {
        _customBigWinSkin = string.IsNullOrEmpty(skinName) ? null : Resources.Load<BigWinTextSkin>(skinName);
    }

    /// <summary>
    /// The size of a win by its ratio to the bet, on the machine's reel spin list.
    /// </summary>
    public static BigWinType GetBigWinType(float winRatio)
    {
        ReelSpinList list = ReelSpinManager.instance != null ? ReelSpinManager.instance._reelSpinList : null;
        if (list != null && winRatio > list._epicWinAmount)
        {
            return BigWinType.Epic;
        }
        if (list != null && winRatio > list._megaWinAmount)
        {
            return BigWinType.Mega;
        }
        return BigWinType.Big;
    }

    public void ShowBigWinBigWinCustom(SpinResultSummary summary)
    {
        Show(summary._totalPayout, false);
    }

    /// <summary>The total of the free spins, or of a bonus game (MiniGameBase shows its prize here too).</summary>
    public void ShowFreeSpinsSummary(SpinResultSummary summary)
    {
        Show(summary._totalPayout, true);
    }

    /// <summary>
    /// A tap on the message: the count jumps to its end, or the message closes.
    /// </summary>
    public void CustomBigWinOnClick()
    {
        if (!_isBlockingFlow)
        {
            return;
        }

        if (OnUserClicked != null)
        {
            OnUserClicked();
        }

        if (_counting)
        {
            _interrupted = true;
        }
        else
        {
            _closeRequested = true;
        }
    }

    public void NotifyBigWinSoundStarted(float length)
    {
        _soundEndTime = Time.time + length;
    }

    public void NotifyBigWinSoundFinished()
    {
        _soundEndTime = 0f;
    }

    /// <summary>
    /// Takes the message away, with its titles shrinking unless immediately; the flow goes on.
    /// </summary>
    public void HideBigWinMessage(bool immediately)
    {
        if (_showCor != null)
        {
            StopCoroutine(_showCor);
            _showCor = null;
        }

        if (_currentBigWin != null)
        {
            if (immediately)
            {
                Destroy(_currentBigWin.gameObject);
            }
            else
            {
                foreach (BigWinTextTitle title in _currentBigWin.GetComponentsInChildren<BigWinTextTitle>())
                {
                    title.Hide();
                }
                foreach (BigWinTextOrnamentAnimator ornament in _currentBigWin.GetComponentsInChildren<BigWinTextOrnamentAnimator>())
                {
                    ornament.Hide();
                }
                Destroy(_currentBigWin.gameObject, _hideTime);
            }
            _currentBigWin = null;
        }

        _counting = false;
        _isBlockingFlow = false;
    }

    private void Show(double amount, bool freeSpins)
    {
        HideBigWinMessage(true);
        _isBlockingFlow = true;
        _interrupted = false;
        _closeRequested = false;
        _soundEndTime = 0f;
        _showCor = ShowCor(amount, freeSpins);
        StartCoroutine(_showCor);
    }

    private IEnumerator ShowCor(double amount, bool freeSpins)
    {
        yield return new WaitForSeconds(_showDelay);

        double bet = SlotMachine.instance._model._lastBetAmount;
        double ratio = bet > 0 ? amount / bet : 0;
        BigWinType type = GetBigWinType((float)ratio);

        if (_customBigWinSkin != null)
        {
            _currentBigWin = Instantiate(_customBigWinSkin, transform);
            BigWinTextSkin.RangedLabel label = freeSpins ? _currentBigWin.GetRangedFreeSpinsLabel(ratio) : _currentBigWin.GetRangedLabel(ratio);
            if (label != null && label._instantiatedObjectPrefab != null)
            {
                Instantiate(label._instantiatedObjectPrefab, _currentBigWin.transform);
            }
            if (_currentBigWin._messageBox != null)
            {
                _currentBigWin._messageBox.text = freeSpins ? "TOTAL WIN" : type.ToString().ToUpper() + " WIN";
            }
        }

        if (ShouldPlayBigWinSound == null || ShouldPlayBigWinSound())
        {
            FCSoundClip sound = AudioPlayer.instance._globalAudio._bigWinSound;
            if (sound != null && sound._audioClip != null)
            {
                NotifyBigWinSoundStarted(sound._audioClip.length);
                AudioPlayer.instance.PlaySoundEffect(sound, 0f, 1f, null, src => NotifyBigWinSoundFinished());
            }
        }

        float countTime = CreditBalance.AnimationTimeForWinAmountCountUp(type, "big_win");
        float startTime = Time.time;
        _counting = true;
        while (!_interrupted && Time.time - startTime < countTime)
        {
            SetCreditText(amount * (Time.time - startTime) / countTime);
            yield return null;
        }
        _counting = false;
        SetCreditText(amount);

        if (OnStopScoreAnimation != null)
        {
            OnStopScoreAnimation();
        }

        float holdEnd = Time.time + _holdTime;
        while (!_closeRequested && (Time.time < holdEnd || Time.time < _soundEndTime))
        {
            yield return null;
        }

        _showCor = null;
        HideBigWinMessage(false);
    }

    private void SetCreditText(double amount)
    {
        if (_currentBigWin != null && _currentBigWin._creditText != null)
        {
            _currentBigWin._creditText.text = Math.Floor(amount).ToString("N0");
        }
    }
}
