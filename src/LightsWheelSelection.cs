/*
 * Runs the bonus prize-selection screen as three chained coroutines. IntroSequence fades in the
 * art and prize views and then starts Spin. Spin steps a highlight around the prize positions once
 * for each winning selection in the model and flies each won value into the centre total.
 * EndSequence then shows the bonus and free-game summary and finally calls Hide. SkipToSpin,
 * SkipToEndofBonus and the shared tween ids let the player cut any stage short; the flags
 * _reachedEndOfBonus and _sequenceDone tell late callbacks and Hide which stage has been reached.
 */
using System.Linq;
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// this class controls a sequence ingame, where you are presented with squares, each containing prizes
// at the start one square is highlighted after squares fade into view
// the highlighted square then loops through the other squares a bunch of times and slows down
// once the highlighted square is equal to the winning square, you get the prize and the prize text moves to the center, adding to the total
// there can be multiple selections, all from this wheel, and you get a prize for each winning selection, until no selections remain
// afterwards, the bonus total is shown and the free games start
public class LightsWheelSelection : MonoBehaviour, iWindow 
{
	/// <summary>
	/// Every intro tween is tagged with this id so that SkipIntro can complete all of them with one
	/// DOTween.Kill call.
	/// </summary>
	private const string INTRO_TWEEN_ID = "intro";
	/// <summary>
	/// Tag for tweens made during Spin, which SkipToEndofBonus completes all at once.
	/// </summary>
	private const string SPIN_TWEEN_ID = "spin";

	public GameObject _bonusGameMain;
	public GameObject _clickThroughButton;
	public GameObject _skipButton;

	[Header("Intro Sequence")]
	public ParticleSystem[] _startEffectParticles;
	public TextMeshPro _bonusText;

	[Header("Explanation Text")]
	public Transform _explanationTextParent;
	public Transform _subTextsParent;
	public Transform _bonusTitleText;
	public TextMeshPro _bonusSymbolsTotalText;
	public TextMeshPro _spinTotalText;
	public TextMeshPro _freeSpinsTotalText;
	public SpriteRenderer _blackHaze;

	[Header("Spin Sequence Texts")]
	public Transform _spinTextsParent;
	public TextMeshPro _startText;
	public TextMeshPro _spinsRemainingNumberText;
	public TextMeshPro _spinsRemainingText;

	[Header("Spin Sequence")]
	public SelectionRayParticles _selectionRayParticle;
	private SelectionRayParticles _leadingSelectionRayParticle;
	public Transform _winningSelectionParticles;
	/// <summary>
	/// Number of full passes around the prize positions before the highlight may start slowing
	/// down.
	/// </summary>
	public int _fastLoopsToComplete = 2;
	/// <summary>
	/// Starting step time in seconds; each step actually waits this value times waitMod (0.75 by
	/// default, so 0.06 s).
	/// </summary>
	public float _spinStartSpeed = 0.08f;
	public Transform[] _selectionPrizePositions;
	public SkeletonAnimation _centerObject;
	public SpriteRenderer _background;
	public SpriteRenderer _prizeFrame;
	public SpriteRenderer[] _prizeFrames;
	public LightsSelectionPrize _highPrizePrefab;
	public LightsSelectionPrize _mediumPrizePrefab;
	public LightsSelectionPrize _lowPrizePrefab;
	public LightsSelectionPrize _pinkPrizePrefab;
	public LightsSelectionPrize _yellowPrizePrefab;
	public LightsSelectionPrize _bluePrizePrefab;
	public LightsSelectionPrize _greenPrizePrefab;
	public TextAsset _weights;
	public FCSoundClip _centerObjectSound;
	public Transform _centerObjectTexts;
	public TextMeshPro _totalWinText;
	public Transform _centerVfx;

	/// <summary>
	/// Fade-in time for each prize view; the intro also waits this long after the last prize starts
	/// fading.
	/// </summary>
	private float _prizeTweenAnimTime = 1f;

	[Header("End Sequence")]
	public Transform _explanationWithSymbolTexts;
	public TextBoxProxy[] _explanationTexts;
	public SpriteRenderer _bonusSymbol;
	public Transform _freeGamesTextsParent;
	public TextMeshPro _freeGamesTotalText;
	public TextMeshPro _freeGamesText;
	public TextMeshPro _freeGamesStartText;
	public SpriteRenderer _blackBackground;

	public bool _useStaticRayColors = false;
	public bool _dontHighlightPrizeDuringSpin = false;

	private int _totalSpins;
	private int _totalFreeSpins;
	private int _totalSymbols;
	private float _blackHazeActiveAlpha;
	private Coroutine _introCor;

	private AudioSource _youWonXSelectionsAndXFreeSpinsSource;
	private AudioSource _twinkleSource;
	private AudioSource _wooshSoundSource;
	public static AudioSource _entranceBgmSource;
	
	/// <summary>
	/// Raised once in Start with the model's total winnings, so only handlers attached before Start
	/// receive it.
	/// </summary>
	public System.Action<double> OnSpinResultsCalculated;
	
	private LightsSelectionPrize[] _prizeViews;
	private double _currentWinnings;
	/// <summary>
	/// Set only once the end summary has finished, or when skipping to the end; Hide closes the
	/// window only when this is true.
	/// </summary>
	private bool _sequenceDone = false;
	/// <summary>
	/// Set as soon as the end is reached, whether by playing or by skipping; it keeps the prize-fly
	/// callback from overwriting the final total and keeps Hide from skipping twice.
	/// </summary>
	private bool _reachedEndOfBonus;
	private Coroutine _spinCor;
	
	LightsWheelSelectionModel _model;
	
	AudioPlayerGlobalAudio _globalAudio;
	AudioVoPack _globalVo;

	/// <summary>
	/// Position of the highlight; it persists between selections and is read by SkipToEndofBonus to
	/// switch off that prize's glow.
	/// </summary>
	private int _currentIndex;
	
	private void Awake()
	{
		// The serialized reference is replaced by a scene instance parented to this object, so
		// later code works on the copy and not the asset.
		_selectionRayParticle = Instantiate(_selectionRayParticle);
		_selectionRayParticle.transform.SetParent(transform);
		_selectionRayParticle.transform.localPosition = Vector3.zero;
		_selectionRayParticle.gameObject.SetActive(false);

		// The leading ray is cloned from the instance made just above, not from the prefab, so it
		// starts with the same setup.
		_leadingSelectionRayParticle = Instantiate(_selectionRayParticle);
		_leadingSelectionRayParticle.transform.SetParent(transform);
		_leadingSelectionRayParticle.transform.localPosition = Vector3.zero;

		
		_totalFreeSpins = SlotMachine.instance._model._numFreeSpins;
		// The symbol count comes from the first free-spins payline of the current spin summary, so
		// that list must hold at least one entry.
		_totalSymbols = SlotMachine.instance._model._currentSpinResultSummary._freeSpinsPaylines[0]._count;

		_globalAudio = AudioPlayer.instance._globalAudio;
		_globalVo = AudioPlayer.instance._globalVo;

		// Saved so that ResetSpinStartTexts can restore the haze's alpha after the spin-start fade
		// has taken it to zero.
		_blackHazeActiveAlpha = _blackHaze.color.a;

		// The intro reads _model only after several seconds of waits, by which time Start has
		// built it.
		_introCor = StartCoroutine(IntroSequence());
	}

	private void Start()
	{
		_model = new LightsWheelSelectionModel(_weights.text);

		if (OnSpinResultsCalculated != null)
		{
			OnSpinResultsCalculated(_model._totalWinnings);
		}

		// One selection is played for each entry in the winning-selection list.
		_totalSpins = _model._winningSelections.Length;

		int totalPrizes = _model._prizes.Length;
		// Prize views are placed one per position by index, so more prizes than positions cannot
		// all be shown.
		if (totalPrizes > _selectionPrizePositions.Count())
		{
			ZENLANIX.Debug.LogError("LightsWheelSelection.Awake: Only " + _selectionPrizePositions.Count() + " prizes are currently supported. Adjust weight file or add more positions to the prefab.");
		}
	}

	public void Show()
	{
		gameObject.SetActive(true);
		_shown = true;
	}

	public void Hide()
	{
		// While the sequence is still running, a close request jumps to the end summary instead of
		// closing; EndSequence calls Hide again once it is done.
		if (_sequenceDone)
		{
			ReelManagerView.instance.ShowReels();
			gameObject.SetActive(false);
			_shown = false;
		}
		else
		{
			if (!_reachedEndOfBonus)
			{
				SkipToEndofBonus();
			}
		}
	}

	private IEnumerator IntroSequence()
	{
		if (_centerObject != null)
		{
			_centerObject.gameObject.SetActive(false);
		}
		_background.gameObject.SetActive(false);
		_bonusText.gameObject.SetActive(true);
		
		// From() fades the text in from alpha 0 to its current alpha.
		DOTween.ToAlpha(()=>_bonusText.color,
			x=>_bonusText.color = x, 0,.5f).From().SetId(INTRO_TWEEN_ID);

		AudioPlayer.instance.PlaySoundEffect(_globalVo._lights_VO_bonus);
		
		yield return new WaitForSeconds(1f);

		int totalParticles = _startEffectParticles.Length;
		for (int i = 0; i < totalParticles; i++)
		{
			_startEffectParticles[i].gameObject.SetActive(true);
		}
		
		yield return new WaitForSeconds(1.7f);

		// The TweenTextOutLeft tween's callback turns the text off; because the tween is tagged, a
		// skip completes it and fires the callback at once.
		UITools.TweenTextOutLeft(_bonusText.transform, 1f, 0f, () =>
		{
			_bonusText.gameObject.SetActive(false);
		}).SetId(INTRO_TWEEN_ID);
		_background.gameObject.SetActive(true);

		// The particles are switched off only when the 3 s background fade completes, or at once
		// if a skip completes this tween.
		DOTween.ToAlpha(()=>_background.color,
			x=>_background.color = x, 0,3).From().SetId(INTRO_TWEEN_ID)
			.OnComplete(() => 
		{
			for (int i = 0; i < totalParticles; i++)
			{
				_startEffectParticles[i].gameObject.SetActive(false);
			}
		});

		if (_prizeFrame != null)
		{
			TweenSpriteColor(_prizeFrame).SetId(INTRO_TWEEN_ID);
		}

		if (_prizeFrames != null)
		{
			for(int i = 0; i < _prizeFrames.Length; i++)
			{
				TweenSpriteColor(_prizeFrames[i]).SetId(INTRO_TWEEN_ID);
			}
		}
		
		for (int i = 0; i < totalParticles; i++)
		{
			// Emission stops here, but the particle objects stay active until the background fade
			// finishes, so live particles can play out.
			_startEffectParticles[i].enableEmission = false;
		}

		yield return new WaitForSeconds(1.2f);

		ReelManagerView.instance.HideReels();
		
		if (_centerObject != null)
		{
			_centerObject.gameObject.SetActive(true);
		}

		if (_centerObjectSound._audioClip != null)
		{
			AudioPlayer.instance.PlaySoundEffect(_centerObjectSound);
		}
		MusicController.instance.Play(_globalAudio._bonusMusicClip);
		
		int totalPrizes = _model._prizes.Length;
		_prizeViews = new LightsSelectionPrize[totalPrizes];

		// The fades are staggered so that they start within about half a second in total; with 10
		// prizes each one starts 0.05 s after the previous one.
		float pauseBetweenSelectionTween = (0.5f / totalPrizes);
		
		for (int i = 0; i < totalPrizes; i++)
		{
			LightsWheelSelectionModel.LightSelectionPrizeData prizeModel = _model._prizes[i];

			LightsSelectionPrize prefab = GetPrefabForType(prizeModel._type);

			// Prize i goes to position i, which is why Start checks the prize count against the
			// position count.
			_prizeViews[i] = FCUtils.InstantiateAsChild(prefab.transform, _selectionPrizePositions[i]).GetComponent<LightsSelectionPrize>();
			_prizeViews[i]._prize = prizeModel._value;

			_prizeViews[i].TweenAlpha(_prizeTweenAnimTime).SetId(INTRO_TWEEN_ID);
			
			yield return new WaitForSeconds(pauseBetweenSelectionTween);
		}

		yield return new WaitForSeconds(_prizeTweenAnimTime);

		for (int i = 0; i < totalPrizes; i++)
		{
			_prizeViews[i].FadeToNormalColor(0.5f).SetId(INTRO_TWEEN_ID);
		}
		yield return new WaitForSeconds(1.5f + _prizeTweenAnimTime);

		// The static entrance music source is cleared here, so SetUpAudioForSkippingToSpin fades
		// it only when a skip happens before this point.
		_entranceBgmSource = null;
		
		_explanationTextParent.gameObject.SetActive(true);
		
		_bonusSymbolsTotalText.text = _totalSymbols.ToString();
		_freeSpinsTotalText.text =  _totalFreeSpins.ToString();
		_spinTotalText.text = _totalSpins.ToString();
		
		UITools.TweenTextInFromRight(_bonusTitleText.transform).SetId(INTRO_TWEEN_ID);
		AudioPlayer.instance.PlaySoundEffect(_globalVo._bonusPrizeSelectionVO);
		
		_blackHaze.gameObject.SetActive(true);
		
		DOTween.ToAlpha(()=>_blackHaze.color,
			x=>_blackHaze.color = x, 0,.5f).From().SetId(INTRO_TWEEN_ID);

		yield return new WaitForSeconds(1.5f);

		_bonusTitleText.transform.DOLocalMove(new Vector3(0,180,0),1).SetEase(Ease.OutCubic).SetId(INTRO_TWEEN_ID);
		_bonusTitleText.transform.DOScale(new Vector3(1,1,1),1).SetEase(Ease.OutCubic).SetId(INTRO_TWEEN_ID);
		
		_subTextsParent.gameObject.SetActive(true);

		// The clip is picked by selection count, so 3 selections plays index 2; the array needs at
		// least _totalSpins entries and _totalSpins must be at least 1.
		AudioPlayer.instance.PlaySoundEffect(_globalVo._youWonXBonusSelectionAnd7FreeSpinsVO[_totalSpins-1],_audioSource => _youWonXSelectionsAndXFreeSpinsSource = _audioSource);
		AudioPlayer.instance.PlaySoundEffect(_globalAudio._twinkle,_audioSource => _twinkleSource = _audioSource);
		
		UITools.TweenTextInFromRight(_subTextsParent.transform).SetId(INTRO_TWEEN_ID);

		yield return new WaitForSeconds(4.5f);
		
		_youWonXSelectionsAndXFreeSpinsSource = null;

		AudioPlayer.instance.FadeAudioSource(_twinkleSource,.5f,0);
		UITools.TweenTextOutLeft(_explanationTextParent.transform, 1f, 0f, () =>
		{
			_explanationTextParent.gameObject.SetActive(false);
		}).SetId(INTRO_TWEEN_ID);
		_twinkleSource = null;

		yield return new WaitForSeconds(1f);
		
		// The intro hands over directly to the spin loop; clearing _introCor afterwards tells
		// SkipIntro that the intro coroutine has ended.
		_spinCor = StartCoroutine(Spin());
		_introCor = null;
	}

	/// <summary>
	/// Turns the sprite on and fades it in from transparent over 3 s; the caller adds the tween id.
	/// </summary>
	Tweener TweenSpriteColor(SpriteRenderer s)
	{
		s.gameObject.SetActive(true);
		return DOTween.ToAlpha(()=>s.color,
			x=>s.color = x, 0,3).From();
	}

	/// <summary>
	/// Brings the screen to the state it has when the intro ends, however far the intro got. The
	/// intro tweens are completed, the remaining visuals are set directly, and any prize views not
	/// yet created are built.
	/// </summary>
	private void SkipIntro()
	{
		// Passing true completes each tween instead of stopping it mid-way, so alphas reach their
		// final values and the OnComplete callbacks run.
		DOTween.Kill(INTRO_TWEEN_ID, true);

		_clickThroughButton.gameObject.SetActive(false);
		if (_introCor != null)
		{
			StopCoroutine(_introCor);
			_introCor = null;
			
			for (int i = 0; i < _startEffectParticles.Length; i++)
			{
				_startEffectParticles[i].gameObject.SetActive(false);
			}
			_bonusText.gameObject.SetActive(false);
			_background.gameObject.SetActive(true);

			if (_prizeFrame != null)
			{
				_prizeFrame.gameObject.SetActive(true);
			}
			
			if (_prizeFrames != null)
			{
				for(int i = 0; i < _prizeFrames.Length; i++)
				{
					_prizeFrames[i].gameObject.SetActive(true);
				}
			}

			ReelManagerView.instance.HideReels();
		}

		if (_youWonXSelectionsAndXFreeSpinsSource != null)
		{
			_youWonXSelectionsAndXFreeSpinsSource.Stop();
		}

		if (_centerObject != null)
		{
			_centerObject.gameObject.SetActive(true);
			if (_centerObject.state != null)
			{
				// Moves the centre animation's track 0 to its end time, so its entrance appears
				// already finished.
				var track = _centerObject.state.GetCurrent(0);
				if (track != null)
				{
					track.Time= track.endTime;
				}
			}
		}

		int totalPrizeViews = _model._prizes.Length;
		// The intro creates prize views one by one with waits in between, so a skip can arrive
		// when none or only some of them exist.
		if (_prizeViews == null)
		{
			_prizeViews = new LightsSelectionPrize[totalPrizeViews];
		}
		for (int i = 0; i < totalPrizeViews; i++)
		{
			if (_prizeViews[i] == null)
			{
				LightsWheelSelectionModel.LightSelectionPrizeData prizeModel = _model._prizes[i];

				LightsSelectionPrize prefab = GetPrefabForType(prizeModel._type);

				_prizeViews[i] = FCUtils.InstantiateAsChild(prefab.transform, _selectionPrizePositions[i]).GetComponent<LightsSelectionPrize>();
				_prizeViews[i]._prize = prizeModel._value;
			}
			// Applies to every prize view, whether it was made by the intro or just now.
			_prizeViews[i].SetPrizeForSpin();
		}
		
		_explanationTextParent.gameObject.SetActive(false);

		SetUpAudioForSkippingToSpin();
	}
	
	public void SkipToSpin()
	{
		SkipIntro();

		_spinCor = StartCoroutine(Spin());
	}

	/// <summary>
	/// Jumps straight to the end summary. The flags are set first, so any prize-fly callback fired
	/// by the kill below leaves the total text alone.
	/// </summary>
	private void SkipToEndofBonus()
	{
		_reachedEndOfBonus = true;
		_sequenceDone = true;
		
		_clickThroughButton.gameObject.SetActive(false);

		SkipIntro();
		
		if (_spinCor != null)
		{
			StopCoroutine(_spinCor);
		}
		
		// Completing the spin tweens runs the fly tween's callback, which destroys the prize text
		// copy and clears the field; the null check below covers a copy whose tween has not been
		// made yet.
		DOTween.Kill(SPIN_TWEEN_ID, true);

		_spinTextsParent.gameObject.SetActive(false);
		UITools.SetOrderInLayer(100, _centerObjectTexts.gameObject);
		
		if (_bigPrizeTextCopy != null)
		{
			Destroy(_bigPrizeTextCopy.gameObject);
		}
		
		_selectionRayParticle.gameObject.SetActive(false);
		_prizeViews[_currentIndex]._selectedGlow.gameObject.SetActive(false);

		if (_wooshSoundSource != null && _wooshSoundSource.clip != null)
		{
			AudioPlayer.instance.FadeAudioSource(_wooshSoundSource, .1f, 0f);
		}
		
		_centerObjectTexts.gameObject.SetActive(true);
		// Shows the model's full total, because the selections that were skipped never added to
		// _currentWinnings.
		_totalWinText.text = _model._totalWinnings.ToString("N0");
		
		StartCoroutine(EndSequence());
	}

	/// <summary>
	/// Fades out intro-only sounds that may still be playing and starts the bonus music that the
	/// intro would otherwise have started.
	/// </summary>
	private void SetUpAudioForSkippingToSpin()
	{
		if (_entranceBgmSource != null && _entranceBgmSource.clip != null)
		{
			AudioPlayer.instance.FadeAudioSource(_entranceBgmSource, .3f, 0f);
		}

		if (_twinkleSource != null && _twinkleSource.clip != null)
		{
			AudioPlayer.instance.FadeAudioSource(_twinkleSource, .3f, 0f);
		}
		
		MusicController.instance.Play(_globalAudio._bonusMusicClip);
	}
	
	/// <summary>
	/// Plays each winning selection in turn. The highlight starts fast, begins slowing when it is
	/// halfway around from the winner, stops on its second arrival at the winner, and then the won
	/// value flies into the centre total.
	/// </summary>
	IEnumerator Spin()
	{
		_clickThroughButton.gameObject.SetActive(false);
		int startIndex = 0;
		for (int s = 0; s < _totalSpins; s++)
		{
			_spinTextsParent.gameObject.SetActive(true);
			
			_spinsRemainingNumberText.text = (_totalSpins - s).ToString();
			_spinsRemainingText.text = ((_totalSpins-s) == 1) ? "selection remaining" : "selections remaining";
			UITools.TweenTextInFromRight(_spinTextsParent.transform).SetId(SPIN_TWEEN_ID);

			// Counts down through the clips, so with 3 selections the clips play in index order 2,
			// 1, then 0.
			AudioPlayer.instance.PlaySoundEffect(_globalAudio._selectionsRemainingVO[_totalSpins - s - 1]);
			
			UITools.SetOrderInLayer(6, _centerObjectTexts.gameObject);
			
			// ResetSpinStartTexts turns the haze off after each selection's intro texts, so it has
			// to be faded back in here.
			if (!_blackHaze.gameObject.activeSelf)
			{
				_blackHaze.gameObject.SetActive(true);
				DOTween.ToAlpha(()=>_blackHaze.color,
					x=>_blackHaze.color = x, 0,.5f).From().SetId(SPIN_TWEEN_ID);
			}

			yield return new WaitForSeconds(2.0f);
			
			AudioPlayer.instance.PlaySoundEffect(_globalVo._startVO);
			AudioPlayer.instance.PlaySoundEffect(_globalAudio._startBurst);
			// These tweens have no From(), so the start text and the haze fade out to zero here.
			DOTween.ToAlpha(()=>_startText.color,
				x=>_startText.color = x, 0,1).SetId(SPIN_TWEEN_ID);
			DOTween.ToAlpha(()=>_blackHaze.color,
				x=>_blackHaze.color = x, 0,.5f).SetId(SPIN_TWEEN_ID);

			_startText.transform.DOScale(3,1f);
			
			UITools.TweenTextOutLeft(_spinsRemainingNumberText.transform).SetId(SPIN_TWEEN_ID);
			_spinsRemainingText.transform.DOMove(new Vector3(UITools._offScreenTextPosLeft.x,
				_spinsRemainingText.transform.position.y, _spinsRemainingText.transform.position.z), 1f)
				.SetEase(Ease.OutCubic).OnComplete(() =>
			{
					_spinTextsParent.gameObject.SetActive(false);
					ResetSpinStartTexts();
			}).SetId(SPIN_TWEEN_ID);

			yield return new WaitForSeconds(1.0f);

			_currentIndex = startIndex;
						
			int length = _selectionPrizePositions.Length;
			bool slowDown = false;
			float speed = _spinStartSpeed;
			float slowDownSpeedMod = 1.2f;
			float waitMod = 0.75f;

			// Slow devices step more slowly and brake more gently (×1.1 per step instead of ×1.2).
			if (Brain._slowDevice)
			{
				speed = 0.1f;
				slowDownSpeedMod = 1.1f;
				waitMod = 1f;
			}

			// Counts steps taken, not prizes; it is compared against the number of fast passes
			// required.
			float totalPrizes = 0;
			bool firstPassComplete = false;
			
			AudioPlayer.instance.PlaySoundEffect(_globalAudio._prizeSpinWhoosh, aSrc=> _wooshSoundSource = aSrc);

			while (true)
			{
				if (_currentIndex >= 0 && _currentIndex < length)
				{
					_selectionRayParticle.SetUpSelectionRay(_prizeViews[_currentIndex], speed, _useStaticRayColors, false);
					_selectionRayParticle.gameObject.SetActive(true);
					_prizeViews[_currentIndex]._selectedGlow.gameObject.SetActive(true);
					_leadingSelectionRayParticle.gameObject.SetActive(false);
					
					AudioPlayer.instance.PlaySoundEffect(_globalAudio._prizeSpinnerTones[_currentIndex]);

					// The first time the slowing highlight reaches the winner it passes by; it
					// stops on the next arrival, a full lap later.
					if (slowDown && _currentIndex == _model._winningSelections[s])
					{
						if (firstPassComplete)
						{
							yield return new WaitForSeconds(0.5f);
							_selectionRayParticle.gameObject.SetActive(false);
							_prizeViews[_currentIndex]._selectedGlow.gameObject.SetActive(false);
							break;
						}
						else
						{
							firstPassComplete = true;
						}
					}
				}
				else
				{
					ZENLANIX.Debug.LogError("LightsWheelSelection.Spin: prize index is fucked up!");
					break;
				}

				// Wraps around, so with 8 positions index 7 is followed by index 0.
				int nextIndex = _currentIndex +1;
				nextIndex %= length;

				totalPrizes++;

				// Each step after slowing has begun multiplies the dwell time, so 11 steps at ×1.2
				// grow 0.08 s to about 0.59 s.
				if (slowDown)
				{
					speed *= slowDownSpeedMod;
				}

				float waitTime = 0;
				// yield return 1 waits one frame, so each dwell is measured in real frame time
				// rather than as a single timed wait.
				while (waitTime < speed*waitMod)
				{
					yield return 1;
					waitTime += Time.deltaTime;
				}
				
				_selectionRayParticle.gameObject.SetActive(false);
				_prizeViews[_currentIndex]._selectedGlow.gameObject.SetActive(false);
				
				// Slowing starts at the position opposite the winner. Example: with 8 positions,
				// winner 3 and 2 fast passes, it starts after step 16 at index 7, passes 3 and
				// stops there after one more lap.
				if (!slowDown && totalPrizes >= (length*_fastLoopsToComplete) && _currentIndex == (_model._winningSelections[s]+(length/2))%length)
				{
					slowDown = true;
					if (_wooshSoundSource != null)
					{
						AudioPlayer.instance.FadeAudioSource(_wooshSoundSource, 7f, 0f, 0f, true);
					}
				}

				_currentIndex = nextIndex;
			}

			// The highlight ended on the winner, so _currentIndex now points at the prize just
			// won.
			var winParticles = FCUtils.InstantiateAsChild(_winningSelectionParticles, _selectionPrizePositions[_currentIndex]);

			AudioPlayer.instance.PlaySoundEffect(_globalAudio._prizeSelectSound);
			
			yield return new WaitForSeconds(2f);
			
			Destroy(winParticles.gameObject);
			_prizeViews[_currentIndex]._vfxBehindText.SetActive(true);
			// The copy of the prize text is made while _vfxBehindText is switched on; it is
			// switched off again right after.
			_bigPrizeTextCopy = FCUtils.InstantiateAsChild(_prizeViews[_currentIndex]._prizeText.transform, _prizeViews[_currentIndex].transform);
			_prizeViews[_currentIndex]._vfxBehindText.SetActive(false);
			
			_bigPrizeTextCopy.DOScale(3, 1).SetId(SPIN_TWEEN_ID);
			UITools.SetOrderInLayer(110, _bigPrizeTextCopy.gameObject);
			
			yield return new WaitForSeconds(1f);
			
			// The value is added now but shown only when the fly tween completes; SkipToEndofBonus
			// shows the model total instead.
			_currentWinnings += _prizeViews[_currentIndex]._prize;
			_bigPrizeTextCopy.DOScale(0, 1).SetEase(Ease.InBack).SetId(SPIN_TWEEN_ID);

			// Fixed fallback target used when there is no centre object.
			Vector3 targetPos = new Vector3(512,386,0);
			if (_centerObject != null)
			{
				targetPos = _centerObject.transform.position;
			}
			
			DOTween.To(()=>_bigPrizeTextCopy.position,x=>_bigPrizeTextCopy.position = x, targetPos,1)
				.SetEase(Ease.InBack).
				OnComplete(() =>
				{
					if (!_reachedEndOfBonus)
					{
						AudioPlayer.instance.PlaySoundEffect(_globalAudio._prizeWinSound);
						_centerObjectTexts.gameObject.SetActive(true);
						_totalWinText.text = _currentWinnings.ToString("N0");
						_totalWinText.transform.DOPunchScale(new Vector3(1.5f, 1.5f, 1.5f), 0.5f, 0, 0f).SetId(SPIN_TWEEN_ID);
						
						_prizeViews[_currentIndex]._vfxBehindText.SetActive(false);
					}
					Destroy(_bigPrizeTextCopy.gameObject);
					_bigPrizeTextCopy = null;
				}).SetId(SPIN_TWEEN_ID);

			// The next selection starts one step past this winner.
			_currentIndex++;
			_currentIndex %= length;


			startIndex = _currentIndex;

			// This wait is longer than the 1 s fly tween, so its callback has run before the next
			// selection begins.
			yield return new WaitForSeconds(3f);
		}
		
		_spinCor = null;
		StartCoroutine(EndSequence());
	}

	/// <summary>
	/// Shows the total and the free-games message, fades to black, and then closes the window by
	/// setting _sequenceDone and calling Hide. Its tweens have no id, so no skip can cut them
	/// short.
	/// </summary>
	private IEnumerator EndSequence()
	{
		// Keeps Hide from calling SkipToEndofBonus while this summary is still playing.
		_reachedEndOfBonus = true;

		_blackHaze.gameObject.SetActive(true);
		DOTween.ToAlpha(()=>_blackHaze.color,
			x=>_blackHaze.color = x, 0,.5f).From();
		
		_centerObjectTexts.transform.DOScale(1.5f,1f).SetEase(Ease.OutBack,2);
		_centerObjectTexts.transform.DOLocalMoveY(85, 0.5f);
		
		_centerVfx.gameObject.SetActive(true);
		
		_explanationWithSymbolTexts.gameObject.SetActive(true);
		DOTween.ToAlpha(()=>_bonusSymbol.color, x=>_bonusSymbol.color = x, 0,.5f).From();
		int totalTexts = _explanationTexts.Length;
		for (int i = 0; i < totalTexts; i++)
		{
			_explanationTexts[i].FadeColor(0f, .5f, true);
		}

		AudioPlayer.instance.PlaySoundEffect(_globalVo._totalBonusPrizesVO);
		
		yield return new WaitForSeconds(4f);

		UITools.SetOrderInLayer(6, _centerObjectTexts.gameObject);

		int totalParticles = _startEffectParticles.Length;
		for (int i = 0; i < totalParticles; i++)
		{
			_startEffectParticles[i].gameObject.SetActive(true);
			_startEffectParticles[i].enableEmission = true;
		}
		
		_blackBackground.gameObject.SetActive(true);
		DOTween.ToAlpha(()=>_blackBackground.color,
			x=>_blackBackground.color = x, 0,2f).From().OnComplete(() => 
		{
			// The bonus scene root is switched off once the black background has fully faded in.
			_bonusGameMain.gameObject.SetActive(false);
		});

		yield return new WaitForSeconds(1f);

		_freeGamesTextsParent.gameObject.SetActive(true);
		_freeGamesTotalText.text = _totalFreeSpins.ToString();
		DOTween.ToAlpha(()=>_freeGamesTotalText.color,
			x=>_freeGamesTotalText.color = x, 0,.5f).From();
		DOTween.ToAlpha(()=>_freeGamesText.color,
			x=>_freeGamesText.color = x, 0,.5f).From();
		DOTween.ToAlpha(()=>_freeGamesStartText.color,
			x=>_freeGamesStartText.color = x, 0,.5f).From();
		
		AudioPlayer.instance.PlaySoundEffect(_globalVo._freeGamesStartVO);
		
		yield return new WaitForSeconds(1f);
		
		// Without From(), these tweens fade the free-game texts out after their one-second
		// fade-in.
		DOTween.ToAlpha(()=>_freeGamesTotalText.color,
			x=>_freeGamesTotalText.color = x, 0,.5f);
		DOTween.ToAlpha(()=>_freeGamesText.color,
			x=>_freeGamesText.color = x, 0,.5f);
		DOTween.ToAlpha(()=>_freeGamesStartText.color,
			x=>_freeGamesStartText.color = x, 0,.5f);
		
		for (int i = 0; i < totalParticles; i++)
		{
			_startEffectParticles[i].enableEmission = false;
		}
		
		_freeGamesTextsParent.transform.DOScale(2,1);

		// Shows the free-spin count on the slot machine's spin button before this window closes.
		SlotMachine.instance._uiManagerSlotMachine.SetSpinButtonText(_totalFreeSpins);
		
		yield return new WaitForSeconds(1f);
		
		// About 7 s after this coroutine starts, the flag lets the Hide call below actually close
		// the window.
		_sequenceDone = true;
		Hide();
	}

	/// <summary>
	/// Flying copy of the won prize text; it is non-null only while that text is on its way to the
	/// centre.
	/// </summary>
	private Transform _bigPrizeTextCopy = null;
	
	/// <summary>
	/// Puts the spin-start texts back to their resting look for the next selection: scale, colour
	/// and centred x positions, with y kept.
	/// </summary>
	void ResetSpinStartTexts()
	{
		_startText.color = Color.white;
		_startText.transform.localScale = Vector3.one;
		_spinsRemainingNumberText.transform.localPosition = 
		    new Vector3(0, _spinsRemainingNumberText.transform.localPosition.y, 0);
		_spinsRemainingText.transform.localPosition = 
		    new Vector3(0, _spinsRemainingText.transform.localPosition.y, 0);

		_blackHaze.gameObject.SetActive(false);
		// The haze is left inactive but given back its saved alpha, so the next From() fade-in in
		// Spin ends at the original opacity.
		_blackHaze.color = new Color(_blackHaze.color.r, _blackHaze.color.g, _blackHaze.color.b, _blackHazeActiveAlpha);

		// Raises the total texts above the prize views while the highlight runs; Spin lowers them
		// to order 6 during its intro texts.
		UITools.SetOrderInLayer(100, _centerObjectTexts.gameObject);
		UITools.SetOrderInLayer(101, _totalWinText.gameObject);
	}

	public virtual void SetBlackStatus(bool status)
	{
		if (status)
		{
			// Both branches pass the same timing values and differ only in the on/off flag.
			UiManager.instance.SetBlackStatus(true, true, 1f, 0, 0.8f);
		}
		else
		{
			UiManager.instance.SetBlackStatus(false, true, 1f, 0, 0.8f);
		}
	}

	/// <summary>
	/// Maps a prize type string from the weights data to its prefab. An unknown type, or one whose
	/// prefab is not assigned, returns null and logs an error.
	/// </summary>
	LightsSelectionPrize GetPrefabForType(string type)
	{
		LightsSelectionPrize prefab = null;
		
		switch (type)
		{
			case "high":
				prefab = _highPrizePrefab;
				break;
			case "medium":
				prefab = _mediumPrizePrefab;
				break;
			case "low":
				prefab = _lowPrizePrefab;
				break;
			case "pink":
				prefab = _pinkPrizePrefab;
				break;
			case "yellow":
				prefab = _yellowPrizePrefab;
				break;
			case "green":
				prefab = _greenPrizePrefab;
				break;
			case "blue":
				prefab = _bluePrizePrefab;
				break;
			default:
				break;
		}

		if (prefab == null)
		{
			ZENLANIX.Debug.LogError("LightsWheelSelection.GetPrefabForColor: Prefab for type is missing! Either you need to link it into this prefab or add your type to the switch statement");
		}
		
		return prefab;
	}

	public bool StillShowTopBar()
	{
		return false;
	}

	public void HideImmediately()
	{
	}

	public bool CanCloseFromBlackClick()
	{
		return false;
	}

	/// <summary>
	/// Set by Show and by the closing branch of Hide.
	/// </summary>
	bool _shown;
	public bool Shown()
	{
		return _shown;
	}

	public void AddOnCloseCallback(System.Action cb)
	{
	}

	public bool IsBlackEnabled()
	{
		return false;
	}

	public void LostFocus()
	{
	}

	public void GainedFocus()
	{
	}

    public virtual bool HasCustomPendingSkuMessage()
    {
        return false;
    }
}
