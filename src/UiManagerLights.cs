using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

/// <summary>
/// UI manager specific to Lights games.
/// Handles most UI initializations and updates
/// </summary>
public class UiManagerLights : MonoBehaviour
{
    public static UiManagerLights instance;

    /// <summary>
    /// Which cabinet background style to use
    /// </summary>
    [System.Serializable]
    public class Cabinet
    {
        /// <summary>
        /// Style being used.
        /// </summary>
        public enum Styles { Silver, Gold };

        /// <summary>
        /// Cabinet style
        /// </summary>
        public Styles _style;

        /// <summary>
        /// Sprite to use for style
        /// </summary>
        public Sprite _sprite;
    }

    /// <summary>
    /// All backgrounds. Primary will be updated via scatter.
    /// </summary>
    public Image[] _bgImages;

    /// <summary>
    /// Credits inside bonus multiplier.
    /// </summary>
    public TextMeshProUGUI _bonusCredits;

    /// <summary>
    /// Current Multiplier;
    /// </summary>
    public TextMeshProUGUI _bonusMultiplier;

    /// <summary>
    /// Total of current multiplier and credits.
    /// </summary>
    public TextMeshProUGUI _bonusTotal;

    /// <summary>
    /// Bonus multiplier image to use.
    /// </summary>
    public Image _bonusImage;

    /// <summary>
    /// Particles used to update credit/multiplier.
    /// </summary>
    public ParticleSystem[] _bonusImageVfx;

    /// <summary>
    /// The current bonus multiplier. Since we animate it, it needs to be stored here.
    /// </summary>
    int _currentBonusMultiplier;

    /// <summary>
    /// The multiplier that is shown (also animated).
    /// </summary>
    int _currentDisplayedMultiplier;

    /// <summary>
    /// The bonus payout value for current bonus (before multiplied). Set when bonus game starts.
    /// </summary>
    double _bonusCreditsValue;

    /// <summary>
    /// Bonus root container. Contains bonus images, etc.
    /// </summary>
    public GameObject _bonusRoot;

    /// <summary>
    /// Jackpot root container. Contains jackpot images, etc.
    /// </summary>
    public GameObject _jackpotRoot;

    /// <summary>
    /// Holds jackpot/bonus images.
    /// </summary>
    public GameObject _topInfoPanel;

    /// <summary>
    /// Description used for progressive tournament. Jackpot root goes inactive since the tournament is progressive, so have dedicated ones to use instead.
    /// </summary>
    public TextBoxProxy _jackpotDescription;

    /// <summary>
    /// This dims the background of jackpot images.
    /// </summary>
    public Image _jackpotDimmedImage;

    /// <summary>
    /// Holds reference to update bonus.
    /// </summary>
    Coroutine _updateBonusCor;

    /// <summary>
    /// Container for laughing head.
    /// </summary>
    public Transform _laughingHeadRoot;

    /// <summary>
    /// Instance for laughing head.
    /// </summary>
    GameObject _laughingHead;

    /// <summary>
    /// Instance for reel anim.
    /// </summary>
    GameObject[] _reelAnimation;

    /// <summary>
    /// Sprites/images to use on each side of screen.
    /// </summary>
    public Image[] _sideCabinetImages;

    /// <summary>
    /// Available cabinet styles and their sprites.
    /// </summary>
    public Cabinet[] _cabnets;

    /// <summary>
    /// Rainbow texture used for machine glow vfx.
    /// </summary>
    public Texture2D _rainbowTexture;

    /// <summary>
    /// Texture used for prolonged anticipation for machine glow vfx.
    /// </summary>
    public Texture2D _aniticipationTexture;

    /// <summary>
    /// Texture used for reel glow vfx.
    /// </summary>
    Texture2D __reelsRainbow = null;

    /// <summary>
    /// Texture used for symbol glow vfx.
    /// </summary>
    Texture2D __symbolsRainbow = null;
    public Texture2D _machineRainbow { get; private set; }
    /// <summary>
    /// Falls back to the machine rainbow when no reels texture is set, so a theme may supply only
    /// the machine texture.
    /// </summary>
    public Texture2D _reelsRainbow { get { return __reelsRainbow == null ? _machineRainbow : __reelsRainbow; } private set { __reelsRainbow = value; } }
    /// <summary>
    /// Falls back through the reels getter, so with only a machine texture set, symbols use the
    /// machine texture as well.
    /// </summary>
    public Texture2D _symbolsRainbow { get { return __symbolsRainbow == null ? _reelsRainbow : __symbolsRainbow; } private set { __symbolsRainbow = value; } }
    Color _themeAnticipationColor;

    /// <summary>
    /// GameObject holding top glow.
    /// </summary>
    public GameObject _tbGlow;

    /// <summary>
    /// GameObject that holds other glow.
    /// </summary>
    public GameObject[] _otherGlows;

    /// <summary>
    /// Used by playing pieces.
    /// </summary>
    public Material _glowMaterial;

    /// <summary>
    /// Group used to set machine glow alpha.
    /// </summary>
    public CanvasGroup _glowGroup;

    /// <summary>
    /// Highlight for credits, activated on big wins.
    /// </summary>
    public GameObject _creditsHighlight;

    /// <summary>
    /// Highlight for level, activated right before payout.
    /// </summary>
    public GameObject _levelHighlight;

    /// <summary>
    /// Various parts of slot machine, with additional properties for Lights.
    /// </summary>
    public CustomSlotMachineParts _customSlotMachineParts;

    /// <summary>
    /// OG guardian sound to restore once game exists.
    /// </summary>
    FCSoundClip _originalChance;

    void Awake()
    {
        // Only one instance is expected. A second one logs an error and then replaces the first as
        // the static instance.
        if (instance != null)
            ZENLANIX.Debug.LogError("Oops, multiple UiManagerLights instances");

        instance = this;
    }

    void Start()
    {
        // Makes a runtime copy before assigning it, so the SetFloat and SetColor calls below
        // change only this scene's glows and never the shared material asset.
        _glowMaterial = new Material(_glowMaterial);
        // The top glow and all other glows share this one material, so a single SetMachineVfx call
        // restyles every glow at once.
        _tbGlow.GetComponent<Image>().material = _glowMaterial;
        foreach (var a in _otherGlows)
        {
            a.GetComponent<Image>().material = _glowMaterial;
        }

        SlotMachine.instance.OnLoad += OnSlotMachineLoad;
        SlotMachine.instance.OnBeforeDisable += OnSlotMachineDisable;
        SlotMachine.instance.OnBetAmountChange += OnBetAmountChange;
        ReelSpinManager.instance.OnQuickStop += OnQuickStop;
        // Replaces any inspector value, so laughing head and reel animations are parented under
        // the machine's reels holder.
        _laughingHeadRoot = SlotMachine.instance._reelsHolder;
    }

    private void OnDestroy()
    {
        SlotMachine.instance.OnLoad -= OnSlotMachineLoad;
        SlotMachine.instance.OnBeforeDisable -= OnSlotMachineDisable;
        SlotMachine.instance.OnBetAmountChange -= OnBetAmountChange;
        ReelSpinManager.instance.OnQuickStop -= OnQuickStop;
        instance = null;
    }

    void OnBetAmountChange(double d)
    {
        UpdateJackpotOverlay();
    }

    void OnQuickStop()
    {
        EndLaughingHead();
    }

    void UpdateJackpotOverlay()
    {
        //will either have desc and no config bet ratio, or no desc and bet ratio. The overlay will get overriden
        if (GameSettings.instance._isLights && TournamentDataManager.instance.ProgressiveTournamentActive())
        {
            // The description is shown only while the player is not betting in the tournament.
            _jackpotDescription.gameObject.SetActive(!TournamentDataManager.instance.IsBettingInTournament(true));
            _jackpotDescription.text = TournamentDataManager.instance.GetProggressiveDescription();
        }
    }

    public void ToggleDimmedJackpotImage(bool active)
    {
        _jackpotDimmedImage.enabled = active;
    }

    void OnSlotMachineLoad(SlotMachineThemeConfig themeConfig)
    {
        // Shows the jackpot panel at load only while a progressive tournament is running.
        if (TournamentDataManager.instance.ProgressiveTournamentActive())
        {
            ShowJackpotArea();
        }

        if (ReelSpinManager.instance != null)
        {
            // Keeps the first VOChance clip so OnSlotMachineDisable can put it back. It stays null
            // when the list is empty.
            _originalChance = ReelSpinManager.instance._audio._sfxDict[ReelSpinSFX.VOChance].Count > 0 ?
                              ReelSpinManager.instance._audio._sfxDict[ReelSpinSFX.VOChance][0] : null;
            // Writes index 0 directly, so the list must already hold at least one entry. A theme
            // with no chance clip stores null in that slot.
            ReelSpinManager.instance._audio._sfxDict[ReelSpinSFX.VOChance][0] = themeConfig._chance._audioClip != null ? themeConfig._chance : null;
        }

        // Highlights start hidden for each loaded theme.
        AnimateCredits(false);
        AnimateLevel(false);
    }

    void DisableAnimation(ref GameObject anim, ReelSpinSFX sfx)
    {
        if (anim != null)
        {
            // Destroys the instance and clears the sfx entry for its sound, so a later theme does
            // not play a stale clip.
            Destroy(anim);
            anim = null;
            if(ReelSpinManager.instance._audio._sfxDict.ContainsKey(sfx))
                ReelSpinManager.instance._audio._sfxDict[sfx] = null;
        }
    }
    
    void OnSlotMachineDisable()
    {
        DisableAnimation(ref _laughingHead, ReelSpinSFX.ThemeLaughingHead);
        CustomLightsUiSetup.useLaughingHead = false;
        if (_reelAnimation != null)
        {
            for (int i = 0; i < _reelAnimation.Length; i++)
            {
                DisableAnimation(ref _reelAnimation[i], ReelSpinSFX.ThemeReelAnimation);
            }
        }
        CustomLightsUiSetup.useReelAnimation = false;

        // Leaving the machine always hides the bonus and jackpot panel.
        HideTopInfoPanel();

        // Restores the chance sound only when one was saved at load.
        if (ReelSpinManager.instance != null && _originalChance != null)
        {
            ReelSpinManager.instance._audio._sfxDict[ReelSpinSFX.VOChance][0] = _originalChance;
            _originalChance = null;
        }

        AnimateCredits(false);
        AnimateLevel(false);
    }
    
    /// <summary>
    /// Show bonus game text mode.
    /// </summary>
    public void ShowBonusArea()
    {
        ShowTopInfoPanel();
        _jackpotRoot.SetActive(false);
        _bonusRoot.SetActive(true);
        if (_jackpotDescription != null)
        {
            _jackpotDescription.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hide bonus game text mode.
    /// </summary>
    public void HideBonusArea()
    {
        // After a bonus, the jackpot panel returns during a progressive tournament. Otherwise the
        // whole panel is hidden.
        if (TournamentDataManager.instance.ProgressiveTournamentActive())
        {
            ShowJackpotArea();
        }
        else
        {
            HideTopInfoPanel();
        }
    }

    /// <summary>
    /// Show jackpot text mode.
    /// </summary>
    public void ShowJackpotArea()
    {
        ShowTopInfoPanel();
        _jackpotRoot.SetActive(true);
        _bonusRoot.SetActive(false);
        // Refreshes the tournament description each time the jackpot panel is shown.
        UpdateJackpotOverlay();
    }
    
    /// <summary>
    /// Hide bonus/jackpot area.
    /// </summary>
    public void HideTopInfoPanel()
    {
        _topInfoPanel.SetActive(false);
    }

    /// <summary>
    /// Show bonus/jackpot area.
    /// </summary>
    public void ShowTopInfoPanel()
    {
        _topInfoPanel.SetActive(true);
    }
    
    public Tween PunchJackpotAreaScale(float scale, float animTime, int vibrato = 0, float elasticity = 0)
    {
        Vector3 scaleVec = new Vector3(scale, scale);

        return _topInfoPanel.transform.DOPunchScale(scaleVec, animTime, vibrato, elasticity);
    }

    /// <summary>
    /// Sets background sprite to side cabinets.
    /// </summary>
    /// <param name="style"> Cabinet style to use.</param>
    public void SetSideCabinets(Cabinet.Styles style)
    {
        Sprite spr = null;
        // Takes the first cabinet with a matching style. When no cabinet matches, the side images
        // are left unchanged.
        foreach (var cabinet in _cabnets)
        {
            if (cabinet._style == style)
            {
                spr = cabinet._sprite;
                break;
            }
        }

        if (spr != null)
        {
            foreach (var image in _sideCabinetImages)
            {
                if (image != null)
                    image.sprite = spr;
            }
        }
    }

    /// <summary>
    /// Sets initial info for bonus game state.
    /// </summary>
    /// <param name="bonusCredits"> Total credits from scatter bonus.</param>
    /// <param name="icon"> Icon used for bonus - usually the scatter symbol.</param>
    public void SetBonusDataInitial(double bonusCredits, Sprite icon)
    {
        _bonusCreditsValue = bonusCredits;
        _bonusCredits.text = HelperMethods.ConvertToShortNumberNotation(bonusCredits);
        _bonusMultiplier.text = "0";
        _bonusTotal.text = "0";
        // Both counters restart at zero, so the coroutine counts up from 1 for the new bonus.
        _currentBonusMultiplier = _currentDisplayedMultiplier = 0;
        _bonusImage.sprite = icon;
        int total = _bonusImageVfx.Length;
        //disable each particle first
        for (int i = 0; i < total; i++)
        {
            // Activates each particle object but turns emission off, so nothing emits until
            // UpdateBonusDataCor enables it.
            _bonusImageVfx[i].gameObject.SetActive(true);
            _bonusImageVfx[i].enableEmission = false;
        }
    }

    /// <summary>
    /// Updates multipler and total.
    /// </summary>
    /// <param name="additonalMultiplier"> Total to add to multipler and update displayed total.</param>
    public void UpdateBonusData(int additonalMultiplier)
    {
        _currentBonusMultiplier += additonalMultiplier;
        // Only one coroutine runs at a time. Multiplier added while it is running is picked up by
        // its while loop, not by a second coroutine.
        if (_updateBonusCor == null)
        {
            _updateBonusCor = StartCoroutine(UpdateBonusDataCor());
        }
    }

    /// <summary>
    /// Coroutine to update displayed multiplier and total.
    /// Using a coroutine to have a buffer to avoid presenting repeat wins without presentaion.
    /// </summary>
    IEnumerator UpdateBonusDataCor()
    {
        int totalParticles = _bonusImageVfx.Length;
        // Steps the shown multiplier by one per 0.5 s until it reaches the stored one. Example:
        // adding 3 takes about 1.5 s and shows 1, 2 and 3.
        while (_currentDisplayedMultiplier < _currentBonusMultiplier)
        {
            _currentDisplayedMultiplier++;
            _bonusMultiplier.text = _currentDisplayedMultiplier.ToString();
            // The total is the shown multiplier times the base bonus credits. Example: 50 credits
            // at multiplier 3 shows 150.
            _bonusTotal.text = HelperMethods.ConvertToShortNumberNotation(_currentDisplayedMultiplier * _bonusCreditsValue);
            //play vfxs
            for (int i = 0; i < totalParticles; i++)
            {
                _bonusImageVfx[i].enableEmission = true;
                _bonusImageVfx[i].Play();
            }
            _bonusImage.transform.DOPunchScale(new Vector3(1.3f, 1.3f), 0.5f, 0, 0);

            yield return new WaitForSeconds(0.5f);
            for (int i = 0; i < totalParticles; i++)
            {
                _bonusImageVfx[i].enableEmission = false;
            }
        }
        // Clearing the handle lets the next UpdateBonusData start a new coroutine once the display
        // has caught up.
        _updateBonusCor = null;
    }

    /// <summary>
    /// Sets theme vfx to use.
    /// </summary>
    /// <param name="machine">Rainbow used for machine.</param>
    /// <param name="reels"><Rainbow used for reels/param>
    /// <param name="symbols"><Rainbow used for symbols/param>
    /// <param name="themeSecondary"><Color used for theme anticipation/param>
    public void SetThemeVfx(Texture2D machine, Texture2D reels, Texture2D symbols, Color themeSecondary)
    {
        _machineRainbow = machine;
        _reelsRainbow = reels;
        _symbolsRainbow = symbols;
        _themeAnticipationColor = themeSecondary;
    }

    /// <summary>
    /// Sets sprite as background for main view - or all.
    /// </summary>
    /// <param name="bg"> Sprite to use for bg.</param>
    public void SetBackground(Sprite bg)
    {
        foreach (var item in _bgImages)
        {
            item.sprite = bg;
        }
    }

    /// <summary>
    /// Set _customLightsUiSetup.useLaughingHead to use correct laughing head overrides, since it's a static class, and parsed after load
    /// </summary>
    /// <param name="anim"> Animation prefab to use.</param>
    /// <param name="pos"> Position to use for gameobject.</param>
    /// <param name="scale"> Scale to use for gameobject.</param>
    /// <param name="laughingHeadSound"> Sound to play when animation plays.</param>
    public void SetLaughingHead(GameObject anim, Vector2 pos, Vector2 scale, FCSoundClip laughingHeadSound)
    {
        CustomLightsUiSetup.useLaughingHead = SetAnimation(out _laughingHead, anim, pos, scale, laughingHeadSound, ReelSpinSFX.ThemeLaughingHead, _laughingHeadRoot);
    }

    /// <summary>
    /// Setup arrays for animation per reel.
    /// </summary>
    /// <param name="size"></param>
    public void SetupReelAnimations(int size)
    {
        _reelAnimation = new GameObject[size];
        // With zero reels, an empty clip list is installed for the reel-animation sound, so no
        // stale clip from a previous theme remains.
        if (size == 0)//disable
        {
            if (ReelSpinManager.instance._audio._sfxDict.ContainsKey(ReelSpinSFX.ThemeReelAnimation))
            {
                ReelSpinManager.instance._audio._sfxDict[ReelSpinSFX.ThemeReelAnimation] = new List<FCSoundClip>();
            }
            else
            {
                ReelSpinManager.instance._audio._sfxDict.Add(ReelSpinSFX.ThemeReelAnimation, new List<FCSoundClip>());
            }
        }
    }

    /// <summary>
    /// Overrides _sfx and returns if reel anim should used;
    /// </summary>
    /// <param name="anim"> animation to use</param>
    /// <param name="scale"> scale to use instance with</param>
    /// <param name="sound"> sound to use for _sfx</param>
    public void SetReelAnimation(GameObject anim, Vector2 scale, FCSoundClip sound, Vector3 pos, int index)
    {
        // The flag takes the result of the latest call, so the index set last decides whether reel
        // animations are used.
        CustomLightsUiSetup.useReelAnimation = SetAnimation(out _reelAnimation[index], anim, pos, scale, sound, ReelSpinSFX.ThemeReelAnimation, _laughingHeadRoot);
    }

    /// <summary>
    /// Instantiate's and sets gameobject's properties. Overrides sfx to play as well.
    /// </summary>
    /// <param name="setAnim">Instance to set. This will overrite a reference. </param>
    /// <param name="anim">Animation to to use to instantiate.</param>
    /// <param name="scale">Scale to use.</param>
    /// <param name="sound">Sound to play. Only sets if there's an audio clip for data clip.</param>
    /// <param name="sfx">What _sfx to set.</param>
    public bool SetAnimation(out GameObject setAnim, GameObject anim, Vector2 pos, Vector2 scale, FCSoundClip sound, ReelSpinSFX sfx, Transform root)
    {
        if (anim == null)
        {
            setAnim = null;
            return false;
        }

        var spread = Instantiate(anim);
        setAnim = spread;
        // Instances are created inactive. PlayAnimation activates them on demand.
        spread.SetActive(false);
        spread.transform.SetParent(root, false);
        spread.transform.localPosition = pos;
        spread.transform.localScale = scale;

        // The sound entry is overridden only when the clip has audio. Otherwise any existing entry
        // stays as it is.
        if (sound._audioClip != null)
        {
            List<FCSoundClip> clips = null;
            if (ReelSpinManager.instance._audio._sfxDict.TryGetValue(sfx, out clips))
            {
                // Handles a key stored with a null list, as DisableAnimation leaves it, by storing
                // a new one-item list.
                if (clips == null)
                {
                    clips = new List<FCSoundClip>() { sound };
                    ReelSpinManager.instance._audio._sfxDict[sfx] = clips;
                }
                else if (clips.Count > 0)
                {
                    // Only slot 0 is replaced, and any further clips are kept.
                    clips[0] = sound;
                }
                else
                {
                    clips.Add(sound);
                }
            }
            else
            {
                ReelSpinManager.instance._audio._sfxDict.Add(sfx, new List<FCSoundClip>() { sound });
            }
        }
        return true;
    }

    /// <summary>
    /// Attached to Slot Machine -> OnReelsStart - tell UI to update iff there is a _sfx already.
    /// </summary>
    public void PlayLaughingHeadAnimation()
    {
        PlayAnimation(_laughingHead);
    }

    /// <summary>
    /// Attatched to ReelSpinManager->OnReelsStop - tell UI to play reel stop anim for relevant reel.
    /// </summary>
    /// <param name="reelId"> Reel id to attempt to play</param>
    public void PlayReelAnimation(int reelId)
    {
        // Reel ids outside the array are ignored, and so is an empty array.
        if (_reelAnimation.Length > 0)
        {
            if (reelId < _reelAnimation.Length)
            {
                PlayAnimation(_reelAnimation[reelId]);
            }
        }
    }

    public void PlayAnimation(GameObject go)
    {
        // Returns early for an object that is already active, so a running animation is not
        // restarted.
        if (go == null || go.activeSelf)
            return;
        var spines = go.GetComponentsInChildren<SkeletonAnimation>(true);
        for (int i = 0, size = spines.Length; i < size; i++)
        {
            var anim = spines[i];
            anim.Reset();
			anim.overrideVertexColor = true;
			// Fades the spine in from transparent over 0.35 s.
			DOTween.To(() => 0f, (float alpha) =>
			{
				anim.vertexColor = Color.white * alpha;
			}, 1, 0.35f);
			anim.gameObject.SetActive(true);
			// When a track ends, the spine fades out over 0.35 s and is then hidden.
			anim.state.End += (state, index)=>
			{
				DOTween.To(() => 1f, (float alpha) =>
				{
					anim.vertexColor = Color.white * alpha;
				}, 0, 0.35f).OnComplete(()=>
				{
					anim.gameObject.SetActive(false);
				});
			};
		}

        // The root is activated only after every spine has been reset and given its fade-in.
        if (!go.activeSelf)
            go.SetActive(true);//this is here to not double enable anim

        var particles = go.GetComponentInChildren<ParticleSystem>();
        if (particles != null)
        {
            particles.Play();
            // When a particle system exists, the whole object is hidden after the system's
            // duration. The null check covers an object destroyed in the meantime.
            HelperMethods.CallAfterDelay(() =>
            {
                if (go != null)
                    go.SetActive(false);
            }, particles.duration);
        }
    }

    /// <summary>
    /// Stop animation at end of spin.
    /// </summary>
    public void EndLaughingHead()
    {
        EndAnimation(_laughingHead);
    }

    void EndAnimation(GameObject go)
    {
        if (go == null || !go.activeSelf)
            return;
        var spines = go.GetComponentsInChildren<SkeletonAnimation>(true);
        for (int i = 0, size = spines.Length; i < size; i++)
        {
            spines[i].state.ClearTracks();
        }
    }

    /// <summary>
    /// Sets main vfx configuration to use.
    /// </summary>
    /// <param name="vfx">Configuration to use.</param>
    public void SetMachineVfx(ReelSpinVFXConfiguration vfx)
    {
        if (vfx == null || vfx._type == ReelSpinVFXConfiguration.ReelSpinVfxType.None)
        {
            // A missing or None configuration hides all glows by fading the group to zero, without
            // changing the material.
            _glowGroup.alpha = 0;
            return;
        }
        // Intensity is used directly as the glow group's alpha.
        _glowGroup.alpha = vfx._intensity;
        if (vfx._type == ReelSpinVFXConfiguration.ReelSpinVfxType.Rainbow)
        {
            //rainbow settings
            _glowMaterial.SetFloat("_RainbowMode", 1);
            _glowMaterial.SetFloat("_RainbowSpeed", vfx._rainbowSpeed);
            _glowMaterial.SetFloat("_RainbowStart", vfx._rainbowStart);
            _tbGlow.SetActive(true);
            switch (vfx._rainbowType)
            {
                case ReelSpinVFXConfiguration.RainbowType.RainbowSideOnly:
                    _tbGlow.SetActive(false);
                    // Side-only mode hides the top glow, then falls through to the normal rainbow
                    // texture and colour.
                    goto case ReelSpinVFXConfiguration.RainbowType.Rainbow;
                case ReelSpinVFXConfiguration.RainbowType.Rainbow:
                    _glowMaterial.SetTexture("_Rainbow", _rainbowTexture);
                    _glowMaterial.SetColor("_Color", Color.white);
                break;
                case ReelSpinVFXConfiguration.RainbowType.ThemeAnticipation:
                    _glowMaterial.SetTexture("_Rainbow", _aniticipationTexture);
                    _glowMaterial.SetColor("_Color", _themeAnticipationColor);
                break;
                case ReelSpinVFXConfiguration.RainbowType.ThemeSpin:
                    _glowMaterial.SetTexture("_Rainbow", _machineRainbow);
                    _glowMaterial.SetColor("_Color", Color.white);
                break;
            }
        }
        else if (vfx._type == ReelSpinVFXConfiguration.ReelSpinVfxType.SolidColor)
        {
            // Solid colour turns rainbow mode off and tints the glow with the configured colour.
            _glowMaterial.SetFloat("_RainbowMode", 0);
            _glowMaterial.SetColor("_Color", vfx.GetColor());
        }
    }

    void FadeGlow(Color to, float time, Color from = new Color(), System.Action onComplete = null)
    {
        DOTween.To(() =>
        {
            // A default Color (all zero) passed as from means "start from the material's current
            // colour".
            return from == new Color() ? _glowMaterial.GetColor("_Color") : from;
        }, (Color color) =>
        {
            _glowMaterial.SetColor("_Color", color);
        }, to, time).OnComplete(() =>
        {
            if (onComplete != null)
            {
                onComplete();
            }
        });
    }

    bool _minTimeAnimation;

    float _creditsAnimTime;

    public void AnimateCredits(bool val, bool force = false)
    {
        // Themes without a credits highlight skip all highlight logic.
        if (_creditsHighlight == null) return;
        if (!val)
        {
            // With the min-time flag clear, stopping only zeroes the countdown. The highlight is
            // hidden here only when force is set.
            if (!_minTimeAnimation)
            {
                _creditsAnimTime = 0;
            }
            else
            {
                // With the min-time flag set, the highlight is hidden at once.
                _creditsHighlight.SetActive(val);//disables animation right away if it's less than 2
            }
            if (force)
            {
                _creditsHighlight.SetActive(val);
            }
        }
        else
        {
            // Starting the highlight clears the min-time flag. AnimateCreditsFor sets it again
            // after this call when needed.
            _minTimeAnimation = false;
            _creditsHighlight.SetActive(val);
        }
    }

    public void AnimateLevel(bool val)
    {
        if (_levelHighlight == null) return;
        _levelHighlight.SetActive(val);
    }

    public void AnimateCreditsFor(float time)
    {
        //turn on time
        AnimateCredits(true);

        // Short highlights are raised to 2 s. Example: 0.8 becomes 2 and sets the min-time flag.
        if (time < 2)
        {
            time = 2;
            _minTimeAnimation = true; //this makes sure the animation will play atleast once for preload add wins
        }
        else
            _minTimeAnimation = false;

        // Update counts this down and stops the highlight once it passes zero.
        _creditsAnimTime = time;
    }

    void Update()
    {
        float prev = _creditsAnimTime;
        if (_creditsAnimTime > 0)
        {
            _creditsAnimTime -= Time.deltaTime;
            // Checking prev > 0 makes the stop call fire once, on the frame the countdown crosses
            // zero.
            if (_creditsAnimTime < 0 && prev > 0)
            {
                AnimateCredits(false, true);
            }
        }
    }
}
