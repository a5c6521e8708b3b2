/*
 * Drives the slot machine's on-screen controls. It subscribes to the SlotMachine singleton's
 * free-spin, spin-start, payout, load and before-disable events in Start and unsubscribes in
 * OnDestroy, updating the payout label, spin button texts and free-spin counters from the
 * machine's model. Button handlers record the pressed button in _latestButtonPressed and forward
 * bet, spin, paytable and store requests to UiManager. Holding the spin button starts a coroutine
 * that turns on auto-spin after one second, while releasing sooner turns it off. Free-spin mode
 * cross-fades the bet-area and free-spin canvas groups through a DOTween tween tagged "ui_fs", and
 * a progressive jackpot counter is loaded asynchronously when a progressive tournament is active.
 */
using UnityEngine;
using System.Collections;

public class UiManagerSlotMachine : MonoBehaviour
{
	public const float PAYLINE_WIDTH = 30.0f;
	/// <summary>
	/// Seconds the spin button must be held before the auto-fire coroutine enables auto-spin; a
	/// release before this counts as a tap and turns auto-spin off.
	/// </summary>
	private const float AUTO_SPIN_REQUIRED_BUTTON_TIME = 1.0f;
	public const float SIDEBAR_GAME_UI_WIDTH_WIDESCREEN = 0.0f;
	public const float SIDEBAR_GAME_UI_WIDTH = 146.0f;
	public const float WIDESCREEN_BOOST_BAR_WIDTH = 0.0f;
	public const float WIDESCREEN_SPIN_BAR_WIDTH = 350.0f;
	/// <summary>
	/// Raised by LoadTheme with the theme id, before the enter_game tracking event is sent.
	/// </summary>
	public static event System.Action<string> _onSlotMachinePlayed;
	
	/// <summary>
	/// Payout label captions: LAST_WIN outside free spins, WINNER_PAID after a paying spin,
	/// TOTAL_WIN while free spins run or remain.
	/// </summary>
	private const string LAST_WIN = "Last Win";
	private const string WINNER_PAID = "Winner Paid";
	private const string TOTAL_WIN = "Total Free Game Win";

	// State toggles

	public bool _slotMachineButtonStatus;

	public tk2dCameraAnchor[] _anchors;
	public tk2dFcButtonWrapper _spinButton;
	public Canvas _spinButtonCanvas;
	public TextBoxProxy _spinButtonText;
	public TextBoxProxy _spinButtonSubText;
	public TextBoxProxy _autospinLabel;
	public TextBoxProxy _freeSpinAmountText;
	public tk2dFcButtonWrapper[] _slotMachineButtons;
	public tk2dButton [] _reelBgButtons;
	public TextBoxProxy _xPaysY;
	public TextBoxProxy _youWonX;
	public string _textHighlightColor;
	public TextBoxProxy _freeSpinsAmountLabel;
	public CanvasGroup _betArea;
	public CanvasGroup _freeSpinArea;
	public CanvasGroup[] _normalSpinAreas;
	public CanvasGroup[] _freeSpinAreas;
	/// <summary>
	/// True while the free-spin UI is shown; OnPayout keeps refreshing the free-spin count while
	/// this is set, even after the count reaches zero.
	/// </summary>
	bool _freeSpinAreaEnabled;
	public tk2dFcButtonWrapper _betPlus;
	public tk2dFcButtonWrapper _betMinus;
	public tk2dFcButtonWrapper _betCycle;
	public tk2dFcButtonWrapper _maxBet;
	public tk2dFcButtonWrapper _buyCreditsNormalVersion;
	public tk2dFcButtonWrapper _buyCreditsSaleVersion;
	public CustomSlotMachineButtonSaleObjects _buyCreditsButtonSaleObjects;
	public tk2dFcButtonWrapper _payTable;
	/// <summary>
	/// Set in OnMachineLoad to whichever of the normal or sale store buttons is shown.
	/// </summary>
	[HideInInspector] public tk2dFcButtonWrapper _buyCredits;
	/// <summary>
	/// Last button handled, set by the button handlers; ButtonBetCycle and ButtonMaxBet set it only
	/// after their classic-mode checks pass.
	/// </summary>
	[HideInInspector] public tk2dFcButtonWrapper _latestButtonPressed;
	public GameObject _betPlusFX;
	public GameObject _betMaxFX;
	/// <summary>
	/// Running coroutines are kept so that a new press can stop the previous one before starting
	/// another.
	/// </summary>
	public System.Collections.IEnumerator _spinButtonCor;
	public System.Collections.IEnumerator _maxBetButtonCor;
	public GameObject[] _reelsBackgrounds;
	public Transform _rootBet;
	public Transform _bottomBackground;
	public Transform[] _helpScreenHighlightedAreas;
	public tk2dButton[] _helpScreenButtons;
	public tk2dBaseSprite _reelsBgColored;
	public Transform [] _uiSlots;
	
	public MessageBoxDialog _confirmMaxBetDialogPrefab;
	
	public TextBoxProxy _debugText;
	
	/// <summary>
	/// Hold time accumulated by the auto-fire coroutine; read on button release to decide whether
	/// the press was a tap.
	/// </summary>
	private float _spinButtonDownTime;
	
	public Transform _jackpotPos;
    /// <summary>
    /// Progressive jackpot counter loaded by SetupProgressiveCounter and destroyed in
    /// OnBeforeDisable.
    /// </summary>
    private JackpotCounter _counter;
    
	public GameObject _uiRoot;
	public Canvas _uiFrontRoot;
	public GameObject _uiBehindRoot;
	public RectTransform _leftSideUi;
	public RectTransform _rightSideUi;
	public TMPro.TextMeshProUGUI _payoutBoxLabel;
	public GameObject _payoutBox;
	public Transform _winnerBonusInGamePos;
	public CanvasGroup _blackLayers;
	/// <summary>
	/// Sorting layer saved by ChangeUiFrontLayer so that ResetUiFrontLayer can restore it.
	/// </summary>
	string _uiFrontOriginalLayer;

	public Transform _freeSpinEffectPrefab;
    public ParticleSystem _autoSpinFX;

	SlotMachine _slotMachine;
   
	/// <summary>
	/// Caches the SlotMachine singleton so that Start and OnDestroy can subscribe and unsubscribe;
	/// a missing instance is only logged.
	/// </summary>
	void Awake()
	{
		_slotMachine = SlotMachine.instance;
		if (_slotMachine == null)
		{
			ZENLANIX.Debug.LogError("Slot machine not set.");
		}

		// Set cameras
		for (int i = 0; i < _anchors.Length; ++i)
		{
			// Points every camera anchor at the UI camera so that anchored elements are positioned
			// against it.
			_anchors[i].AnchorCamera = CameraLocator.instance._ui;
		}
		
		if (_debugText)
		{
			_debugText.gameObject.SetActive(false);
		}
		
		// A zero-length tween hides the black overlay from the start.
		TurnOffBlackLayers(0);
	}

    void Start()
    {
		// The spin button is the origin for experience star effects.
		ExpManager.instance._starSpewOrigin = _spinButton.transform;
		
	    // These handlers are removed in OnDestroy, which skips the removal when no machine was
	    // cached.
	    _slotMachine.OnStartFreeSpins += OnStartFreeSpins;
		_slotMachine.OnSpinStart += OnSpinStart;
		_slotMachine.OnPayout += OnPayout;
		_slotMachine.OnLoad += OnMachineLoad;
		_slotMachine.OnBeforeDisable += OnBeforeDisable;
		
		// Immediate mode sets the bet area to full alpha and the free-spin area to zero without
		// tweening, and resets the spin button text.
		SetFreeSpinUiEnabled(false, true);
		
		if (CreditBalance.instanceFreeSpin != null)
		{
			CreditBalance.instanceFreeSpin.Reset();
		}
    }

	void OnDestroy()
	{
		if (_slotMachine != null)
		{
			_slotMachine.OnStartFreeSpins -= OnStartFreeSpins;
			_slotMachine.OnSpinStart -= OnSpinStart;
			_slotMachine.OnPayout -= OnPayout;
			_slotMachine.OnLoad -= OnMachineLoad;
			_slotMachine.OnBeforeDisable -= OnBeforeDisable;
		}
	}

	/// <summary>
	/// Shows the payout box and picks its caption: TOTAL_WIN while free spins remain, WINNER_PAID
	/// for a positive payout, otherwise the caption set at spin start stays.
	/// </summary>
	void OnPayout()
	{
		if (_payoutBox != null)
		{
			_payoutBox.SetActive(true);
		}
		
		if (_payoutBoxLabel != null)
		{			
			int freeSpins = _slotMachine._model._numFreeSpins;
			
			if (freeSpins > 0)
			{
				_payoutBoxLabel.text = TOTAL_WIN;
			}
			else if (_slotMachine._lastSpinResultSummary._totalPayout > 0)
			{
				_payoutBoxLabel.text = WINNER_PAID;
			}
		}
		
		int newFreeSpins = _slotMachine._model._numFreeSpins;
		// Also runs when the free-spin UI is on at zero remaining, so the last free spin shows "0"
		// and "Free Spins Left" instead of a stale count.
		if (_freeSpinAreaEnabled || newFreeSpins > 0)
		{
			SetSpinButtonText(newFreeSpins);
			
			if (_freeSpinAmountText != null)
			{
				_freeSpinAmountText.text = string.Format("{0}", newFreeSpins.ToString());
			}
		}
	}
	
	/// <summary>
	/// Resets the caption before each spin. It becomes TOTAL_WIN only when the model is free
	/// spinning or has won free spins and the machine's _prevNumFreeSpins is not zero.
	/// </summary>
	void OnSpinStart()
	{
		if (_payoutBoxLabel != null)
		{
			string lastWin = LAST_WIN;
			if (_slotMachine._model._isFreeSpinningOrWonFreeSpins && _slotMachine._prevNumFreeSpins != 0)
			{
				lastWin = TOTAL_WIN;
			}
			
			_payoutBoxLabel.text = lastWin;
		}
	}

	/// <summary>
	/// Handles the machine's load event: starts a tournament if possible, loads the progressive
	/// counter for a progressive tournament, shows the UI root, forces the normal-spin layout and
	/// picks the store button.
	/// </summary>
	void OnMachineLoad(SlotMachineThemeConfig themeConfig)
	{
		TournamentDataManager.instance.PotentiallyStartTournament();
		
		if (TournamentDataManager.instance.ProgressiveTournamentActive())
		{
			SetupProgressiveCounter();
		}
		
		// In a classic widescreen tablet layout, the left panel moves right and the right panel
		// moves left by 36 units.
		if (GameSettings.instance._isClassic && GameLoadingManager._tabletSlotMachine && Brain._widescreen)
		{
			if (_leftSideUi != null)
			{
				_leftSideUi.anchoredPosition = new Vector2(36.0f, 0.0f);
			}
			if (_rightSideUi != null)
			{
				_rightSideUi.anchoredPosition = new Vector2(-36.0f, 0.0f);
			}
		}
		
		if (_uiRoot != null)
		{
			_uiRoot.SetActive(true);
		}
		
		SetFreeSpinUiEnabled(false, true);
		
		if (_payoutBoxLabel != null)
		{
			_payoutBoxLabel.text = LAST_WIN;
		}

		if (_buyCreditsNormalVersion != null)
		{
			Promo coinStorePromo = PromoManager.instance.GetCoinStorePromo();
			// A sale counts only when the coin store promo exists and its sale type is not
			// Default.
			bool saleActive = coinStorePromo != null && coinStorePromo._info._saleType != PromoInfo.SaleType.Default;
			
			if (saleActive && _buyCreditsSaleVersion != null)
			{
				_buyCredits = _buyCreditsSaleVersion;
				_buyCreditsButtonSaleObjects.SetUpSaleInfo(coinStorePromo._info);
				
				_buyCreditsNormalVersion.gameObject.SetActive(false);				
				_buyCreditsSaleVersion.gameObject.SetActive(true);
			}
			else
			{
				_buyCredits = _buyCreditsNormalVersion;
				_buyCreditsNormalVersion.gameObject.SetActive(true);
				
				if (_buyCreditsSaleVersion != null)
				{
					_buyCreditsSaleVersion.gameObject.SetActive(false);
				}
			}
			
			// Tells listeners that _buyCredits may now point at a different button.
			if (_onBuyButtonUpdated != null)
			{
				_onBuyButtonUpdated();
			}
		}
	}

	public event System.Action _onBuyButtonUpdated;
	/// <summary>
	/// Destroys the jackpot counter and clears the field so that the next SetupProgressiveCounter
	/// requests a fresh one, then hides the UI root.
	/// </summary>
	void OnBeforeDisable()
	{
		if (_counter != null)
		{
			Destroy(_counter.gameObject);
			_counter = null;
		}
		
		if (_uiRoot != null)
		{
			_uiRoot.SetActive(false);
		}
	}

	/// <summary>
	/// The count parameter is not read; the free-spin balance is reset and the free-spin UI fades
	/// in over one second.
	/// </summary>
	void OnStartFreeSpins(int obj)
	{
		CreditBalance.instanceFreeSpin.Reset();
		SetFreeSpinUiEnabled(true);
		
		if (_payoutBoxLabel != null)
		{
			_payoutBoxLabel.text = TOTAL_WIN;
		}
	}
	
	/// <summary>
	/// Shows the free-spin count as the main text with a pluralised subtext; for example, 1 gives
	/// "Free Spin Left" and 3 gives "Free Spins Left".
	/// </summary>
	public void SetSpinButtonText(int freeSpins)
	{		
		SetSpinButtonTexts(
			freeSpins.ToString(), 
			string.Format("Free Spin{0} Left", freeSpins == 1 ? string.Empty : "s")
		);
		
		if (_freeSpinsAmountLabel != null)
		{
			_freeSpinsAmountLabel.text = freeSpins.ToString();
		}		
	}
	
	public void ResetSpinButtonText()
	{
		SetSpinButtonTexts("SPIN!", _slotMachine.GetSpinButtonSubText());
	}
	
	public void SetSpinButtonTexts(string mainText, string subText)
	{
		if (_spinButtonText != null)
		{
			_spinButtonText.text = mainText;
		}
		
		if (_spinButtonSubText != null)
		{
			_spinButtonSubText.text = subText;
		}
	}

	/// <summary>
	/// Writes to the autospin label, not to the spin button's subtext.
	/// </summary>
	public void SetSpinSubText(string subText)
	{
		if (_autospinLabel != null)
		{
			_autospinLabel.text = subText;
		}
	}

	public void SetFreeSpinUiEnabled(bool status, bool immediate = false)
	{
		_freeSpinAreaEnabled = status;

		if (!status)
		{
			ResetSpinButtonText();
		}

		// fadeIn is the group being revealed: the free-spin area when enabling, the bet area when
		// disabling.
		var fadeIn = status ? _freeSpinArea : _betArea;
		var fadeOut = status ? _betArea : _freeSpinArea;

		// Kills any running cross-fade by its id first, so that two tweens never write the alphas
		// at once; false stops it where it is instead of jumping to its end.
		DG.Tweening.DOTween.Kill("ui_fs", false);
		
		if (immediate)
		{
			SetFSAlpha(fadeIn, fadeOut, 1, status);
		}
		else
		{
			// Tweens a from 0 to 1 over one second, and each update sets all groups; for example,
			// at a = 0.25 the incoming group is at 0.25 and the outgoing one at 0.75.
			DG.Tweening.DOVirtual.Float(0, 1, 1, (a) => {
				SetFSAlpha(fadeIn, fadeOut, a, status);
			}).SetId("ui_fs");
		}
	}
	
	/// <summary>
	/// Normal spin areas follow the bet area and free-spin areas follow the free-spin area; null
	/// array entries are skipped.
	/// </summary>
	void SetFSAlpha(CanvasGroup fadeIn, CanvasGroup fadeOut, float a, bool status)
	{
        if (fadeIn != null)
        {
            fadeIn.alpha = a;
        }

        if (fadeOut != null)
        {
            fadeOut.alpha = 1 - a;
        }

        foreach (var uf in _normalSpinAreas)
        {
            if (uf == null) continue;

            if (status)
            {
                uf.alpha = 1 - a;
            }
            else
            {
                uf.alpha = a;
            }
        }

		foreach (var uf in _freeSpinAreas)
		{
			if (uf == null) continue;

			if (status)
			{
				uf.alpha = a;
			}
			else
			{
				uf.alpha = 1 - a;
			}
		}
	}

	/// <summary>
	/// Stops the hold timer. With auto-spin allowed, a release before one second turns auto-spin
	/// off, while a longer hold leaves it running.
	/// </summary>
	public void Handle_spinButtonButtonUpEvent(UnityEngine.EventSystems.BaseEventData data)
	{
		_latestButtonPressed = _spinButton;
		if (_spinButtonCor != null)
		{
			StopCoroutine(_spinButtonCor);
			_spinButtonCor = null;
		}

		if (_slotMachine._allowAutoSpin && _spinButtonDownTime < AUTO_SPIN_REQUIRED_BUTTON_TIME)
		{
			_slotMachine.SetAutoSpin(false);
		}
	}

	public void Handle_spinButtonButtonDownEvent()
	{
		Handle_spinButtonButtonDownEventInternal(true);
	}

	/// <summary>
	/// Spins on press. The hold timer starts only when auto-spin is allowed and the press came from
	/// the spin button, so calls with false never enable auto-spin by holding.
	/// </summary>
	public void Handle_spinButtonButtonDownEventInternal(bool fromSpinButton)
	{
		_latestButtonPressed = _spinButton;
		_slotMachine._triedToSpin = true;

		UiManager.instance.SpinReels();

		// Stops any earlier timer so that only one coroutine accumulates hold time.
		if (_spinButtonCor != null)
		{
			StopCoroutine(_spinButtonCor);
			_spinButtonCor = null;
		}
				
		if (_slotMachine._allowAutoSpin && fromSpinButton)
		{		
			_spinButtonCor = Handle_spinButtonButtonAutoFireEvent();
			StartCoroutine(_spinButtonCor);
		}
	}

	/// <summary>
	/// Adds frame time until one second is reached (about 60 frames at 60 fps), then enables
	/// auto-spin and ends. The particle effect is restarted unless the vacation setting is on.
	/// </summary>
	IEnumerator Handle_spinButtonButtonAutoFireEvent()
	{
		_spinButtonDownTime = 0;
		while (true)
		{
			_spinButtonDownTime += Time.deltaTime;

			if (_spinButtonDownTime >= AUTO_SPIN_REQUIRED_BUTTON_TIME)
			{
				_slotMachine.SetAutoSpin(true);
					
				if (_autoSpinFX != null && !GameSettings.instance._isSlotsVacation)
				{
					_autoSpinFX.time = 0.0f;
					_autoSpinFX.enableEmission = true;
					_autoSpinFX.Play();
				}

				break;
			}

			yield return null;
		}
	}

	void ButtonSpinReels()
	{ // doc: 1. prepare spin
		_slotMachine._triedToSpin = true;
		UiManager.instance.SpinReels ();
	}

	public void ButtonBetDecrease()
	{ // doc: Handle bet decrease button
		_latestButtonPressed = _betMinus;
				
		UiManager.instance.BetDecrease();
		// The click sound plays only outside classic mode.
		if (!GameSettings.instance._isClassic)
		{
			AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);
		}
	}

	public void ButtonBetIncrease()
	{ // doc: Handle bet increase button press
		_latestButtonPressed = _betPlus;

		UiManager.instance.BetIncrease();
		if (!GameSettings.instance._isClassic)
		{
			AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);
		}
	}

	public void ButtonBetCycle()
	{ // doc: Handle bet cycle press
		// In classic mode, the press is ignored while the reels spin or a big-win display blocks
		// the flow.
		if (GameSettings.instance._isClassic)
		{
			if (_slotMachine._isSpinning)
			{
				return;
			}
		
			if (BigWinText.instance._isBlockingFlow)
			{
				return;
			}
		}
		
		UiManager.instance.BetCycle();
		_latestButtonPressed = _betCycle;
	}

	public void ButtonPaytable()
	{ // doc: Handle open pay table
		_latestButtonPressed = _payTable;
		// Tournament layouts are used only when the player can play in a tournament outside
		// classic mode, with the progressive layout if a progressive tournament is active;
		// otherwise the enum's default layout is used.
		UiManager.instance.ShowPaytable(TournamentDataManager.instance.CanPlayInTournament(true) && !GameSettings.instance._isClassic ? (TournamentDataManager.instance.ProgressiveTournamentActive() ? PaytablePage.Layout.ProgressiveTournament : PaytablePage.Layout.Tournament) : default(PaytablePage.Layout));
	}

	public void AddCreditsButton(Transform btn)
	{ // doc: Handle opening coin store
		_latestButtonPressed = _buyCredits;
		UiManager.instance.AddCreditsButton(btn);
	}

	public void ButtonMaxBet()
	{ // doc: Handle Max bet pressed (looks for in classic mode to see if slot machine is spinning) also handles dialog
		if (GameSettings.instance._isClassic)
		{
			if (_slotMachine._isSpinning)
			{
				return;
			}
			
			if (BigWinText.instance._isBlockingFlow)
			{
				return;
			}	
		}
		
		_latestButtonPressed = _maxBet;
		
		// With a dialog prefab and the confirm setting on, max bet goes through a dialog that is
		// shown only when the machine is not spinning or ending a spin. Otherwise the bet is set
		// at once without spinning.
		if (_confirmMaxBetDialogPrefab != null && GameSettings.instance._confirmMaxBet)
		{
			if (!_slotMachine.IsSpinningOrEndOfSpin)
			{
				MessageBoxDialog dialog = Instantiate(_confirmMaxBetDialogPrefab);
				dialog._expandFromPosition = _maxBet.transform;
				
				dialog.SetData(string.Empty, "Confirm Max Bet", (s) => {
					// On "ok", a delayed coroutine sets max bet and spins, and any earlier one is
					// stopped first; the click sound plays for any reply outside classic mode.
					if (s == "ok")
					{
						if (_maxBetButtonCor != null)
						{
							StopCoroutine(_maxBetButtonCor);
							_maxBetButtonCor = null;
						}
						_maxBetButtonCor = MaxBetButtonCor();
						StartCoroutine(_maxBetButtonCor);
					}
					
					if (!GameSettings.instance._isClassic)
					{
						AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);
					}
				});
			}
		}
		else
		{
			UiManager.instance.BetMax();
		}
	}
    
	// Delay this button action.
	private IEnumerator MaxBetButtonCor()
	{
		// The bet is raised before SpinReels so that the spin uses the max bet.
		yield return new WaitForSeconds(0.5f);
		_slotMachine._triedToSpin = true;
		UiManager.instance.BetMax();
		UiManager.instance.SpinReels();
	}
	
	
	/// <summary>
	/// Notifies listeners, sends a play/enter_game tracking event with the theme id, and applies
	/// the footprint's generic big-win skin.
	/// </summary>
	public void LoadTheme(SlotMachineThemeConfig theme)
	{
		if (_onSlotMachinePlayed != null)
		{
			_onSlotMachinePlayed(theme._id);
		}
		
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.play) {
			sub2 = TrackingEventSub2.enter_game,
			sub3 = theme._id.ToString(),
			cnt = 1.0
		});

		BigWinText.instance.SetCustomBigWinSkin(GameSettings.instance._footprint.genericBigWin);
	}
	
	// ---------------------------------------------------------------------------------------
	// ---------------------------------------------------------------------------------------
	// ---------------------------------------------------------------------------------------
	public void ShowReelsBackgrounds()
	{ // Enable reels backgrounds
		foreach (var z in _reelsBackgrounds)
		{
			if (z != null)
			{
				z.SetActive(true);
			}
		}
	}
	
	public void HideReelsBackgrounds()
	{ // Disable reels backgrounds for those ones which replace whole slot machine interface
		foreach (var z in _reelsBackgrounds)
		{
			if (z != null)
			{
				z.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Hides the bet root and bottom background; ResetUIForFreeSpins reactivates them.
	/// </summary>
	public void HideUIForFreeSpins()
	{
		if (_rootBet != null)
		{
			_rootBet.gameObject.SetActive(false);
		}
		
		if (_bottomBackground != null)
		{
			_bottomBackground.gameObject.SetActive(false);
		}
	}
	
	public void ResetUIForFreeSpins()
	{
		if (_rootBet != null)
		{
			_rootBet.gameObject.SetActive(true);
		}
		
		if (_bottomBackground != null)
		{
			_bottomBackground.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// Does nothing when the footprint names no counter asset. Without a counter, it loads one
	/// asynchronously; with one, it only re-registers it under the current tournament key.
	/// </summary>
	public void SetupProgressiveCounter()
	{
		if (!string.IsNullOrEmpty(GameSettings.instance._footprint.slotsProgressiveCounter))
		{
			if (_counter == null)
			{
				// The theme is captured at request time so that a load finishing after a theme
				// change is rejected.
				string expectedTheme = _slotMachine._themeId;
				AsynchronousLoadingManager._instance.RequestGameObjectLoad(GameSettings.instance._footprint.slotsProgressiveCounter, true, (go) =>
				{
					// A counter created while this load was pending is replaced.
					if (_counter != null)
					{
						Destroy(_counter.gameObject);
					}
					
					if (go != null)
					{
						_counter = go.GetComponent<JackpotCounter>();
						// Parented without keeping its world position, then centred on the jackpot
						// anchor.
						_counter.transform.SetParent(_jackpotPos, false);
						_counter.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
						JackpotCounterManager.instance.SetCounter(TournamentDataManager._data.key, _counter);
					}
				}, asset => {
					// Validation callback: rejects the asset if the player has left the slot
					// machine, the theme has changed, or this component or the jackpot position is
					// gone.
					if (!UiManager.instance.InSlotMachine) return false;
					if (expectedTheme != _slotMachine._themeId) return false;
					return this != null && transform != null && gameObject != null && _jackpotPos != null;
				});
			}
			else
			{
				JackpotCounterManager.instance.SetCounter(TournamentDataManager._data.key, _counter);
			}
		}
	}
	
	public void ChangeUiFrontLayer(string layer)
	{
		// The saved layer is replaced on every call, so after two calls ResetUiFrontLayer restores
		// the layer set by the first.
		_uiFrontOriginalLayer = _uiFrontRoot.sortingLayerName;
		_uiFrontRoot.sortingLayerName = layer;
	}
	
	public void ResetUiFrontLayer()
	{
		// Does nothing until a layer has been saved.
		if (_uiFrontOriginalLayer.IsNotEmpty())
		{
			_uiFrontRoot.sortingLayerName = _uiFrontOriginalLayer;
		}
	}
	
	public void TurnOnBlackLayers(float time)
	{
		// Tweens the overlay alpha from its current value to 1 over time seconds;
		// TurnOffBlackLayers tweens it to 0 the same way.
		DG.Tweening.DOTween.To(() => _blackLayers.alpha, x => _blackLayers.alpha = x, 1, time);
	}
	
	public void TurnOffBlackLayers(float time)
	{
		DG.Tweening.DOTween.To(() => _blackLayers.alpha, x => _blackLayers.alpha = x, 0, time);
	}
}
