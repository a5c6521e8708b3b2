/*
 * Shows a pick-one-option screen. Show scales it in, or lets an OnBeforeShow handler animate it
 * and call back; ShowAnimationCompleted then enables extra objects, starts every button's pick and
 * marks the screen ready. The first click raises OnOptionSelect and starts a countdown in Update,
 * after which _isRunning turns false. Hide acts only once the screen is ready and no longer
 * running: it scales the screen shut, restores the saved music and plays the hide sound.
 */
using Holoville.HOTween;
using System.Collections.Generic;
using UnityEngine;

public class OptionPickScreen:MonoBehaviour, iWindow {

    public float _delayBeforeShow = 2.0f;
    public bool _setBlackStatus = true;
    /// <summary>
    /// Countdown in seconds after a selection; Show resets it to 2.8.
    /// </summary>
    private float _closingDelay = 2.8f;

    public List<OptionPickScreenButton> _buttons;
    public GameObject[] _enableOnShow;

    public FCSoundClip _selectSound;
    public FCSoundClip _showSound;
    public FCSoundClip _hideSound;
    public FCMusicClip _music;

    private bool _optionSelected;
    private bool __isRunning;
    private bool _closing;
    private bool _isReady;
    public static OptionPickScreen _instance;
    public event System.Action<OptionPickScreenButton> OnOptionSelect;
    /// <summary>
    /// The handler gets ShowAnimationCompleted and must call it, or the buttons never start and
    /// Hide stays blocked.
    /// </summary>
    public event System.Action<System.Action> OnBeforeShow;

    private void Awake() {
        _instance = this;
    }
	public bool _isRunning {
        get { return __isRunning; }
    }
    public void Show() {
        __isRunning = true;
        _optionSelected = false;
        _closing = false;
        _closingDelay = 2.8f;

        if(OnBeforeShow != null) {
            OnBeforeShow(ShowAnimationCompleted);
        }
        else {
            Transform optionScreenT = transform;
            optionScreenT.localScale = new Vector3(1.0f, 0.0f, 1.0f);
            // Grows the height from 0 to full over 0.3 s after _delayBeforeShow, which is 2 s by
            // default, overshooting slightly with EaseOutBack.
            HOTween.To(optionScreenT, 0.3f, new TweenParms().Prop("localScale", Vector3.one).Delay(_delayBeforeShow).Ease(EaseType.EaseOutBack).OnComplete(
             delegate () {
                 ShowAnimationCompleted();
             }));
        }

        if (_showSound._audioClip != null) {
            AudioPlayer.instance.PlaySoundEffect(_showSound);
        }        

        if (_music._audioClip != null) {
            MusicController.instance.PlayBonusMusic(_music);
        }
    }
    private void ShowAnimationCompleted() {
        foreach (GameObject go in _enableOnShow) {
            go.SetActive(true);
        }

        _buttons.ForEach(b=>b.StartPick());
        _isReady = true;
    }

    // Use this for initialization
    void Start()
    {
        foreach(OptionPickScreenButton btn in _buttons) {
            btn.OnClick += ButtonOnClick;
        }
    }

    void Update() {
        // After a selection, deltaTime counts down from 2.8 s; at 60 fps that is about 168 frames
        // before _isRunning becomes false.
        if(_closing) {
            _closingDelay -= Time.deltaTime;
            if(_closingDelay <= 0) {
                __isRunning = false;
            }
        }
    }

    private void ButtonOnClick(OptionPickScreenButton btn) {
        // Only the first click selects; later clicks fire no event or sound.
        if (!_optionSelected) {
            _optionSelected = true;
            if(OnOptionSelect != null) {
                OnOptionSelect(btn);
            }
            if (_selectSound._audioClip != null) {
                AudioPlayer.instance.PlaySoundEffect(_selectSound);
            }            
            _closing = true;
        }
        // EndPick runs on every button for every click, including clicks after the selection.
        _buttons.ForEach(b=>b.EndPick());
    }    

    public virtual void SetBlackStatus(bool status) {
        if (_setBlackStatus) {
            if (status) {
                UiManager.instance.SetBlackStatus(true, true, 1.0f, 0.0f, 0.8f);
            }
            else {
                UiManager.instance.SetBlackStatus(false, true, 1.0f, 0.0f, 0.8f);
            }
        }
    }

    public bool StillShowTopBar() {
        return false;
    }

    public bool CanCloseFromBlackClick() {
        return false;
    }

    public void Hide() {
        // Hide does nothing before the show finishes or while the closing countdown is still
        // running.
        if(!_isReady) { return; }
        if(__isRunning) { return; }
        _isReady = false;
        foreach (GameObject go in _enableOnShow) {
            go.SetActive(false);
        }
        Transform optionScreenT = transform;        
        HOTween.To(optionScreenT, 0.1f, new TweenParms().Prop("localScale", new Vector3(1.0f, 0.0f, 1.0f)).Ease(EaseType.Linear).OnComplete(
            delegate () {
                if (_music._audioClip != null) {
                    MusicController.instance.PlaySavedMusic();
                }

                if (_hideSound._audioClip != null) {
                    AudioPlayer.instance.PlaySoundEffect(_hideSound);
                }
            }));
    }

    public void HideImmediately() {

    }

    /// <summary>
    /// Stays true through the closing countdown, until Update clears the running flag.
    /// </summary>
    public bool Shown() {
        return _isRunning;
    }

    public void AddOnCloseCallback(System.Action cb) {

    }

    public bool IsBlackEnabled() {
        return false;
    }

    public void LostFocus() {

    }

    public void GainedFocus() {

    }

    public virtual bool HasCustomPendingSkuMessage() {
        return false;
    }
}
