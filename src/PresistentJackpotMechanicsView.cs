/*
 * Draws the persistent jackpot bar, its spin counter and the jackpot amount, and plays the win
 * sequence. It subscribes to the slot machine's reel-stop events. When the reels stop it refreshes
 * the texts, tweens the bar from the last shown fill to the mechanics' new _percent, and switches
 * the fire effects at a threshold. The blocking reel-stop coroutine flies a seven from each
 * recorded symbol to the bar. On a triggered jackpot it then opens the reward screen and holds
 * play until that screen hides. Hiding it rolls the mechanics to the next jackpot and redraws. An
 * info box opened from the UI hides itself after SECONDS_TO_SHOW_BOX.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Debug = ZENLANIX.Debug;
using DG.Tweening;
using System;

public class PresistentJackpotMechanicsView : MonoBehaviour
{
	const string SPIN_TOTAL_TEXT = "$SPINTOTAL";
	const string COIN_TOTAL_TEXT = "$COINS";
	const string GOAL_TEXT = "$GOAL";
	const float SECONDS_TO_SHOW_BOX = 15.0f;

	[Serializable]
	public class TargetBarSymbol
	{
		public Transform _image;
		public ParticleSystem _particles;
		public Image _scale;
	}

	public RectTransform _uiRoot;
	public TextBoxProxy _goalText;
	public TextBoxProxy _spinsText;
	public TextBoxProxy _levelText;
	public RectTransform _progressBarImage;
	public Transform _progressBarFx;
	public GameObject _progressBarSparkleVfx;
	public ParticleSystem _levelUpVfx;
	public GameObject _progressBarSparkleOnFireVfx;
	public ParticleSystem[] _fireVfx;
	public float _fillAmountForFireVfx = 0.8f;
	public RectTransform _infoBox;
	public TextBoxProxy _infoBoxText;
	public TargetBarSymbol _redSeven;
	public TargetBarSymbol _blueSeven;
	public TargetBarSymbol _purpleSeven;
	public Transform _targetPos;
	public Transform _redSevenPrefab;
	public Transform _blueSevenPrefab;
	public Transform _purpleSevenPrefab;

	public WinnerBonusRewardScreen _winnerBonusViewPrefab;

	/// <summary>
	/// Whichever sparkle object currently represents the bar. ToggleFireVfx swaps it between the
	/// normal and on-fire versions.
	/// </summary>
	private GameObject _currentProgressBarVfx;
	private float _progressBarImageFullLength;
	private Tween _currentProgressBarTween;
	private bool _anyBoxShown;
	private DateTime _timeBoxWasShown;
	/// <summary>
	/// The fill last tweened towards, used as the start value of the next tween.
	/// </summary>
	private float _currPercent;
	private string _initialInfoBoxText;
	private bool _fireVfxOn;

	private SlotMachine _slotMachine;
	private PresistentJackpotMechanics _mechanics;

	/// <summary>
	/// Held true while the reward screen is up. OnReelsStopBlocking waits on it.
	/// </summary>
	private bool _windowVisible = false;

	// Use this for initialization
	void Start()
	{
		// The bar's width as placed in the layout is taken as 100 percent, so the bar must start
		// at full width.
		_progressBarImageFullLength = _progressBarImage.sizeDelta.x;
		_currentProgressBarVfx = _progressBarSparkleVfx;

		_initialInfoBoxText = _infoBoxText.text;
		
		_slotMachine = SlotMachine.instance;
		if (_slotMachine != null)
		{
			// The subscriptions come before the mechanics check, so a missing mechanics object
			// still relies on OnDestroy to unsubscribe.
			_slotMachine.OnReelsStopped += OnReelsStopped;
			_slotMachine.OnReelsStopBlocking += OnReelsStopBlocking;
		}

		_mechanics = _slotMachine._model.GetCustomMechanics<PresistentJackpotMechanics>();
		if (_mechanics == null)
		{
			Debug.LogError("PresistentJackpotMechanics required.");
			Destroy(gameObject);
			return;
		}

		SetUpProgressBarPrefab();
	}

	//Clean up
	void OnDestroy()
	{
		if (_slotMachine != null)
		{
			_slotMachine.OnReelsStopped -= OnReelsStopped;
			_slotMachine.OnReelsStopBlocking -= OnReelsStopBlocking;
		}
	}

	void Update()
	{
		// Uses wall-clock time, so the box hides 15 seconds after it opened regardless of time
		// scale.
		if (_anyBoxShown && _timeBoxWasShown.AddSeconds(SECONDS_TO_SHOW_BOX) < System.DateTime.Now)
		{
			HideBoxes();
		}
	}

	void SetUpProgressBarPrefab()
	{
		UpdateVFX();
		UpdateTexts();
		_currPercent = _mechanics._percent;
		SyncView(_mechanics._percent);
	}

	void OnReelsStopped()
	{
		UpdateTexts();

		// Kills any unfinished fill tween by its id so two spins never drive the bar at once.
		// _currPercent is set to the target immediately, so the next tween starts from the target
		// even if this one is cut short.
		DOTween.Kill("per_tween");
		DOVirtual.Float(_currPercent, _mechanics._percent, 0.5f, (float p) => {
			SyncView(p);
		}).SetId("per_tween");

		_currPercent = _mechanics._percent;
		UpdateVFX();
	}

	void SyncView(float percent)
	{
		//Progress bar image
		float l = percent * _progressBarImageFullLength;
		_progressBarImage.sizeDelta = new Vector2(l, _progressBarImage.sizeDelta.y);

		//Fx
		Vector3 s = _progressBarFx.localScale;
		s.x = percent;
		_progressBarFx.localScale = s;
	}

	//Overlay view if jackpot is won
	IEnumerator OnReelsStopBlocking()
	{
		// Always waits out the seven animation, 0.9 seconds, before any jackpot check.
		yield return StartCoroutine(AnimateSevens());

		if (_mechanics._triggered)
		{
			_windowVisible = true;

			WinnerBonusRewardScreen window = Instantiate(_winnerBonusViewPrefab) as WinnerBonusRewardScreen;
			window.OnShow += WindowOnShow;
			window.OnHide += WindowOnHide;

			while (_windowVisible) yield return 1;
		}
	}

	private IEnumerator AnimateSevens() {
		// The bar icon pulses only for the first seven of each colour per spin, while every seven
		// gets its own flying copy.
		bool redAnimated = false;
		bool blueAnimated = false;
		bool purpleAnimated = false;
		for (int i = 0; i < _mechanics._symbolPositions.Count; i++) {
			PresistentJackpotMechanics.SymbolPosition position = _mechanics._symbolPositions[i];
			ReelSymbol symbol = ReelManagerView.instance.GetSymbols(position._row)[position._col];

			Transform sevenTrans = _redSevenPrefab;
			TargetBarSymbol barSymbol = null;
			Vector3 symbolTargetPosition = _targetPos.position;
			// Mid7, Mid6 and Mid5 map to the red, blue and purple sevens. Any other tracked value
			// keeps the red prefab and flies to _targetPos.
			switch(position._symbolValue) {
				case SymbolValue.Mid7:
					sevenTrans = _redSevenPrefab;
					symbolTargetPosition = _redSeven._image.position;
					if (!redAnimated) {
						barSymbol = _redSeven;
						redAnimated = true;
					}
					break;
				case SymbolValue.Mid6:
					sevenTrans = _blueSevenPrefab;
					symbolTargetPosition = _blueSeven._image.position;
					if (!blueAnimated) {
						barSymbol = _blueSeven;
						blueAnimated = true;
					}
					break;
				case SymbolValue.Mid5:
					sevenTrans = _purpleSevenPrefab;
					symbolTargetPosition = _purpleSeven._image.position;
					if (!purpleAnimated) {
						barSymbol = _purpleSeven;
						purpleAnimated = true;
					}
					break;
			}

			Vector3 symbolPos = Vector3.zero;
			// Converts the reel symbol's world position through viewport space from the 3D reel
			// camera to the UI camera. Without Reels3dCamera the seven spawns at the origin.
			if (Reels3dCamera.instance != null) {
				symbolPos = symbol.GetPosition();
				Camera r3dCam = Reels3dCamera.instance._main;
				Vector3 symbolScreenPos = r3dCam.WorldToViewportPoint(symbolPos);
				symbolPos = CameraLocator.instance._ui.ViewportToWorldPoint(symbolScreenPos);
			}

			Transform seven = Instantiate(sevenTrans, symbolPos, Quaternion.identity) as Transform;
			Animate(seven, symbolTargetPosition, 0.9f, 0.23f, () => {
				Destroy(seven.gameObject);
			});

			if (barSymbol != null) {
				AnimateBarIcon(barSymbol, 0.9f);
			}
		}

		yield return new WaitForSeconds(0.9f);
	}

	public void Animate(Transform t, Vector3 finalPos, float duration, float scale, System.Action callback) {
		// With a 0.9 duration, the move waits 0.2 s and runs 0.7 s. The shrink starts at 0.27 s,
		// runs 0.585 s and ends before the move finishes at 0.9 s.
		float a = 0.2f;
		t.DOMove(finalPos, duration - a).SetEase(Ease.OutQuad).SetDelay(a).OnComplete(() => {  
			if (callback != null) {
				callback();
			}
			Destroy(t.gameObject);
		});
		t.DOScale(scale, duration * 0.65f).SetDelay(duration * 0.3f).SetEase(Ease.InBack);
	}

	public void AnimateBarIcon(TargetBarSymbol bar, float delay) {
		Transform img = bar._image;
		// After the delay the icon rocks to -10, +10 and back to 0 degrees, 0.1 s per step, and
		// the sequence plays twice. The 20 particles are emitted at once, not after the delay.
		DOTween.Sequence().SetDelay(delay).SetLoops(2, LoopType.Yoyo).Append(img.DORotate(new Vector3(0, 0, -10), 0.1f)).Append(img.DORotate(new Vector3(0, 0, 10), 0.1f)).Append(img.DORotate(new Vector3(0, 0, 0), 0.1f));
		bar._particles.Emit(20);

		// The flash image is reset to full size and opaque white so each pulse starts from the
		// same state, then grows to 2 and fades out.
		bar._scale.transform.localScale = Vector3.one;
		bar._scale.transform.DOScale(2.0f, 0.3f).SetDelay(delay);
		bar._scale.color = Color.white;
		bar._scale.DOColor(new Color(1f, 1f, 1f, 0f), 0.35f).SetDelay(delay);
	}

	void WindowOnShow(WinnerBonusRewardScreen window)
	{
		// Filled before WindowOnHide calls UseNextJackpot, so the screen shows the value that was
		// won.
		window.Fill(_mechanics._data._jackpotValue);
	}

	void WindowOnHide(WinnerBonusRewardScreen window)
	{
		// Clearing the flag first releases the waiting coroutine. UseNextJackpot sets _percent to
		// 0, so the following OnReelsStopped tweens the bar down to empty and shows the new
		// jackpot.
		_windowVisible = false;
		_mechanics.UseNextJackpot();
		OnReelsStopped();
	}

	void UpdateTexts()
	{
		// Shown as count over maximum, for example "12/30".
		_spinsText.text = _mechanics._data._triggerCount + "/" + _mechanics._data._maxTriggerCount;
		
		double jackpotValue = _mechanics._data._jackpotValue;
		_goalText.text = "JACKPOT " + HelperMethods.ConvertToShortNumberNotation(jackpotValue);
	}

	void UpdateVFX()
	{
		//Check if progressbar is empty
		if (_mechanics._percent <= 0.01f)
		{
			_currentProgressBarVfx.SetActive(false);
		}

		//Check if we have to enable fire vfx
		if (_mechanics._percent >= _fillAmountForFireVfx)
		{
			if (!_fireVfxOn)
			{
				ToggleFireVfx(true, true);
			}
		}
		else
		{
			if (_fireVfxOn)
			{
				ToggleFireVfx(false, false);
			}
		}

		_currentProgressBarVfx.SetActive(true);
	}

	public void PopInfoBoxOnClick()
	{
		PopInfoBox(_infoBox);
	}

	public void PopInfoBox(RectTransform box, bool forceShow = false)
	{
		// Without forceShow this acts as a toggle: a click while the info box is open hides it
		// instead.
		if (!forceShow && _infoBox.gameObject.activeSelf)
		{
			HideBoxes();
			return;
		}

		box.gameObject.SetActive(true);
		if (forceShow)
		{
			box.localScale = Vector3.one;
			DOTween.Kill("box");
		}

		// From() animates the box up from 0.01 to its current scale. This is why forceShow and
		// HideInfoBox reset the scale to one first.
		box.DOScale(0.01f, 0.3f).From().SetId("box");
		
		if (box == _infoBox)
		{
		}

		_timeBoxWasShown = DateTime.Now;
		_anyBoxShown = true;
	}

	public void HideInfoBox(RectTransform box)
	{
		box.DOScale(0.01f, 0.3f).OnComplete(() => {
			box.gameObject.SetActive(false);
			// Scale is restored after hiding so the next From() tween grows to full size.
			box.localScale = Vector3.one;
		}).SetId("box");
		
		// Cleared at once rather than when the shrink ends, so Update stops its timeout check
		// right away.
		_anyBoxShown = false;
	}

	public void HideBoxes()
	{
		if (_infoBox.gameObject.activeInHierarchy)
			HideInfoBox(_infoBox);
	}

	public void ToggleFireVfx(bool status, bool playSoundEffect = false)
	{
		if (status)
		{
			//Enable vfx switch
			if (_progressBarSparkleOnFireVfx != null)
			{
				//Enable if current vfx is enabled
				if (_currentProgressBarVfx.activeSelf)
				{
					_progressBarSparkleOnFireVfx.SetActive(true);
				}
				
				_progressBarSparkleVfx.SetActive(false);
				_currentProgressBarVfx = _progressBarSparkleOnFireVfx;
			}

			//Enable fire 
			if (_fireVfx != null && _fireVfx.Length > 0)
			{
				for (int i = 0, count = _fireVfx.Length; i < count; i++)
				{
					_fireVfx[i].enableEmission = true;
					_fireVfx[i].Play();
				}
			}

			_fireVfxOn = true;

			if(playSoundEffect)
			{
				AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._winnerBonusOnFireSound);
			}
		}
		else
		{
			//Disable vfx switch
			if (_progressBarSparkleOnFireVfx != null)
			{
				//Enable if current vfx is enabled
				if (_currentProgressBarVfx.activeSelf)
				{
					_progressBarSparkleVfx.SetActive(true);
				}

				_progressBarSparkleOnFireVfx.SetActive(false);
				_currentProgressBarVfx = _progressBarSparkleVfx;
			}

			//Disable fire
			if (_fireVfx != null && _fireVfx.Length > 0)
			{
				for (int i = 0, count = _fireVfx.Length; i < count; i++)
				{
					// Only emission is turned off. Particles already alive finish on their own
					// rather than vanishing.
					_fireVfx[i].enableEmission = false;
				}
			}

			_fireVfxOn = false;
		}
	}
}
