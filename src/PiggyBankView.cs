/*
 * Animates a piggy bank icon and shows a timed info box. A punch-scale plays on each spin once the
 * bank's value exceeds its price. A looping shake with coin particles runs while the player is out
 * of coins and the bank should be highlighted. OnEnable/OnDisable subscribe and unsubscribe slot
 * machine or lobby events according to the prefab flags. Update polls whether the info box should
 * pop up or has been visible long enough.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class PiggyBankView : MonoBehaviour
{
    private const float SECONDS_TO_SHOW_BOX = 30f;

    public float piggyImageScaleAmount = 0.5f;
    public float piggyImageAnimTime = 1f;

    public RectTransform _piggyImage;
    public ParticleSystem _vfx;
    public bool _lobbyPrefab;
    public bool _genericPrefab;
    public float _waitTimeForIdleAnim;
    public float _piggyAnimTime;
    public float _piggyShakeStrength;
    public float _piggyShakeElasticity;
    public int _piggyShakeVibrato;
    public ParticleSystem _coinParticleSystem;
    public RectTransform _infoBox;

    private Coroutine _outofCoinsCor;
    /// <summary>
    /// Set while the spin punch tween runs, so overlapping spins do not stack punches; the tween's
    /// OnComplete clears it.
    /// </summary>
    private bool _playingAnimation;
    private DateTime _timeBoxWasShown;
    private bool _anyBoxShown;
    private bool _prevValueGreaterThanPrice;
    /// <summary>
    /// The first popup check happens 5 seconds after enabling; later checks come every 20 seconds.
    /// </summary>
    private float _checkTime = 5f;

    private void Update()
    {
        CheckPopupShowHide();
    }

    private void OnSpinStart()
    {
        // Free spins, or a pending free spin win, suppress the punch.
        if (!_playingAnimation && !SlotMachine.instance._model._isFreeSpinningOrWonFreeSpins && PiggyBankWindow.IsValueGreaterThanPrice(true))
        {
            if (_vfx != null)
            {
                _vfx.time = 0f;
                _vfx.Play();
            }

            if(_piggyImage != null)
            {
                _playingAnimation = true;
                _piggyImage.DOPunchScale(new Vector3(piggyImageScaleAmount, piggyImageScaleAmount), piggyImageAnimTime, 0, 0f).OnComplete(() => {
                    _playingAnimation = false;
                });
            }
        }
    }

    public void OpenPiggyBankWindow()
    {
        UiManager.instance.ShowPiggyBankWindow();
    }

    private void OnShowComplete()
    {
        if (Brain.instance._slotMachineModel != null)
            StartOrStopOutOfCoinsAnimation(Brain.instance._slotMachineModel.CheckForOutOfCoins());
    }

    private void OnOutOfCoins(bool outOfCoins)
    {
        StartOrStopOutOfCoinsAnimation(outOfCoins);
    }

    private void StartOrStopOutOfCoinsAnimation(bool outOfCoins)
    {
        if (outOfCoins && PiggyBankWindow.ShouldHighlightPiggyBank())
        {
            // The null check keeps a single loop running. The activeInHierarchy check is needed
            // because Unity cannot start a coroutine on an inactive object.
            if (_outofCoinsCor == null && gameObject.activeInHierarchy)
            {
                _outofCoinsCor = StartCoroutine(OutOfCoinsAnimation());
            }
        }
        else if (_outofCoinsCor != null)
        {
            StopCoroutine(_outofCoinsCor);
            _outofCoinsCor = null;
        }
    }

    private void OnEnable()
    {
        // Slot and generic prefabs listen for the slot machine model. If one already exists, it is
        // wired immediately instead of waiting for the creation event.
        if (!_lobbyPrefab || _genericPrefab)
        {
            Brain.instance.OnCreatedSlotMachineModel += OnCreatedSlotMachineModel;
            if (SlotMachine.instance != null && SlotMachine.instance._model != null)
                OnCreatedSlotMachineModel(SlotMachine.instance._model);
        }

        if (_lobbyPrefab || _genericPrefab)
        {
            LobbyBottomBar._onShowComplete += OnShowComplete;
        }
    }

    private void OnCreatedSlotMachineModel(SlotMachineModel slotMachineModel)
    {
        // The handler removes itself, so the wiring happens once per creation. OnDisable removes
        // the other two handlers.
        Brain.instance.OnCreatedSlotMachineModel -= OnCreatedSlotMachineModel;
        slotMachineModel.OnOutOfCoinsCheck += OnOutOfCoins;
        SlotMachine.instance.OnSpinStart += OnSpinStart;
    }

    private void OnDisable()
    {
        if (_outofCoinsCor != null)
        {
            StopCoroutine(_outofCoinsCor);
            _outofCoinsCor = null;
        }

        if (!_lobbyPrefab || _genericPrefab)
        {
            if (Brain.instance != null)
            {
                Brain.instance.OnCreatedSlotMachineModel -= OnCreatedSlotMachineModel;
            }

            if (Brain.instance != null && Brain.instance._slotMachineModel != null)
            {
                Brain.instance._slotMachineModel.OnOutOfCoinsCheck -= OnOutOfCoins;
            }

            if (SlotMachine.instance != null)
            {
                SlotMachine.instance.OnSpinStart -= OnSpinStart;
            }
        }
        if (_lobbyPrefab || _genericPrefab)
        {
            LobbyBottomBar._onShowComplete -= OnShowComplete;
        }
    }

    private IEnumerator OutOfCoinsAnimation()
    {
        while (true)
        {
            _piggyImage.DOPunchRotation(new Vector3(0f, 0f, _piggyShakeStrength), _piggyAnimTime, _piggyShakeVibrato, _piggyShakeElasticity);
            _coinParticleSystem.time = 0f;
            _coinParticleSystem.Play();
            yield return new WaitForSeconds(_waitTimeForIdleAnim);

            // After the wait the component may have been destroyed. Unity's overloaded == then
            // reports null, and the loop ends.
            if (this == null || gameObject == null)
                yield break;

            // Rotation is reset before the next punch, so leftover offsets from the previous shake
            // do not accumulate.
            _piggyImage.localRotation = Quaternion.identity;
        }
    }

    private void CheckPopupShowHide()
    {
        if (!_anyBoxShown)
        {
            _checkTime -= Time.deltaTime;
            if (_checkTime <= 0f)
            {
                _checkTime = 20f;
                PiggyBankModel model = Brain.instance._piggyBankModel;
                PersistedDataLog log = DataPersister.instance._log;
                if (model != null && model.IsPiggyBankDataReady)
                {
                    bool valueGreater = PiggyBankWindow.IsValueGreaterThanPrice(true);
                    // The box pops only when the value is newly above the price.
                    // _prevValueGreaterThanPrice is assigned only true, and only here, so an
                    // instance pops the box at most once.
                    bool boxShouldBeShown = (valueGreater && !_prevValueGreaterThanPrice);
                    bool coinsModifiedRecently = false;
                    // coinsModifiedRecently is set when at least 24 hours have passed since the
                    // logged popup time.
                    if (DateTime.UtcNow.Subtract(log.piggyBankLastPopupTime).TotalHours >= 24)
                    {
                        coinsModifiedRecently = true;
                    }

                    if (boxShouldBeShown && coinsModifiedRecently)
                    {
                        _prevValueGreaterThanPrice = valueGreater;
                        log.piggyBankBreaksSincePopup = DataPersister.instance._data.piggyBankBreaks;
                        log.piggyBankLastPopupTime = DateTime.UtcNow;
                        PopInfoBox();
                    }
                }
            }
        }
        // The box hides itself 30 seconds after it was shown, measured in local time.
        if (_anyBoxShown && _timeBoxWasShown.AddSeconds(SECONDS_TO_SHOW_BOX) < DateTime.Now)
        {
            HideInfoBox();
        }
    }

    private void PopInfoBox()
    {
        if (_infoBox == null) return;
        _infoBox.gameObject.SetActive(true);
        // Killing the shared id stops a running hide tween. Otherwise its OnComplete would
        // deactivate the box just popped.
        DOTween.Kill("pb_box");
        // From() animates from 0.01 up to the current scale, which HideInfoBox restores to one.
        _infoBox.DOScale(0.01f, 0.3f).From().SetId("pb_box");
        _timeBoxWasShown = DateTime.Now;
        _anyBoxShown = true;
    }

    public void HideInfoBox()
    {
        // Scale is reset to one after deactivating, so the next PopInfoBox grows to full size
        // again.
        _infoBox.DOScale(0.01f, 0.3f).OnComplete(() => {
            _infoBox.gameObject.SetActive(false);
            _infoBox.localScale = Vector3.one;
        }).SetId("pb_box");
        _anyBoxShown = false;
    }
}
