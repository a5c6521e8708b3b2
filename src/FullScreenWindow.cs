using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// Base of the game's windows. A window is loaded (usually through AsynchronousLoadingManager),
/// shows itself once its subclass calls DoneLoading, animates in with _transitionIn (or its
/// FullScreenWindowAnimator), and on Hide animates out with _transitionOut and destroys itself.
/// The static part is the registry of open windows that every iWindow reports to; it keeps
/// UiManager's current window, the black background and the focus of the windows below in step.
/// </summary>
public class FullScreenWindow : MonoBehaviour, iWindow
{
    public enum TransitionType
    {
        none,
        scale,
        flip,
        slide
    }

    private class OpenWindow
    {
        public iWindow _window;
        public bool _black;
        public bool _hiding;
    }

    private const float TRANSITION_TIME = 0.3f;
    private const float SLIDE_DISTANCE = 1000f;

    private static readonly List<OpenWindow> _openWindows = new List<OpenWindow>();

    public static event Action _onOtherWindowClosed;
    public static event Action<iWindow> _onOtherWindowOpening;
    public static Action _lastWindowHidingCallback;

    /// <summary>
    /// Where the next window to wake grows out of; taken (and cleared) by that window's Awake.
    /// </summary>
    public static Transform _sExpandFromPosition;

    public TransitionType _transitionIn = TransitionType.scale;
    public TransitionType _transitionOut = TransitionType.scale;
    public Transform _expandFromPosition;
    public bool _stillShowTopBar;
    public bool _closeFromBlackClick = true;
    public bool _useBlack = true;
    public bool _playOpenCloseSounds = true;
    public float _tabletSizeAdjustment = 1f;
    /// <summary>
    /// The window waits for its class to call DoneLoading; a view whose class has nothing to load
    /// (the post-purchase dialog) turns this off, and the window shows once started.
    /// </summary>
    public bool _waitForLoading = true;

    [HideInInspector]
    public bool _shown;
    [HideInInspector]
    public bool _inStateTransition;
    [HideInInspector]
    public float _windowOpenTime;

    private bool _loaded;
    private bool _started;
    private bool _registered;
    private bool _showDone;
    private bool _closing;
    private bool _closed;
    private Vector3 _homePosition;
    private Vector3 _homeScale;
    private Quaternion _homeRotation;
    private Tween _tween;
    private event Action _onClose;

    #region Registry

    /// <summary>
    /// A window starts showing: it goes on top of the open windows, the one below loses focus, and
    /// UiManager makes it its current window.
    /// </summary>
    public static void WindowIsShowing(iWindow window, bool fadeBackground)
    {
        if (window == null || Find(window) != null)
        {
            return;
        }

        OpenWindow top = Top();
        if (top != null)
        {
            top._window.LostFocus();
        }

        bool blackShown = AnyBlack();
        _openWindows.Add(new OpenWindow { _window = window, _black = fadeBackground });

        if (fadeBackground && !blackShown)
        {
            window.SetBlackStatus(true);
        }

        if (_onOtherWindowOpening != null)
        {
            _onOtherWindowOpening(window);
        }

        if (UiManager.instance != null)
        {
            UiManager.instance._currentFullScreenWindow = window;
            UiManager.instance.UpdateUIButtonStatusToWindow(window);
        }
    }

    /// <summary>
    /// A window starts hiding: the black background fades with the last window that uses it.
    /// </summary>
    public static void WindowIsHiding(iWindow window)
    {
        OpenWindow entry = Find(window);
        if (entry == null || entry._hiding)
        {
            return;
        }

        entry._hiding = true;

        if (entry._black && !AnyBlack())
        {
            window.SetBlackStatus(false);
        }
    }

    /// <summary>
    /// A window is gone: the one below gets the focus back; when none is left UiManager goes back
    /// to its state and the callback waiting for the last window runs.
    /// </summary>
    public static void WindowIsHidden(iWindow window)
    {
        OpenWindow entry = Find(window);
        if (entry == null)
        {
            return;
        }

        if (!entry._hiding)
        {
            WindowIsHiding(window);
        }

        _openWindows.Remove(entry);

        OpenWindow top = Top();
        if (top != null)
        {
            if (UiManager.instance != null)
            {
                UiManager.instance._currentFullScreenWindow = top._window;
            }
            top._window.GainedFocus();
            return;
        }

        if (UiManager.instance != null)
        {
            UiManager.instance._currentFullScreenWindow = null;
        }

        if (_onOtherWindowClosed != null)
        {
            _onOtherWindowClosed();
        }

        // Copied and cleared first, so a callback that opens a window can add a new one.
        Action lastWindowHiding = _lastWindowHidingCallback;
        _lastWindowHidingCallback = null;
        if (lastWindowHiding != null)
        {
            lastWindowHiding();
        }
    }

    /// <summary>
    /// Runs the callback once the last open window has hidden.
    /// </summary>
    public static void AddLastWindowHidingCallback(Action cb)
    {
        _lastWindowHidingCallback += cb;
    }

    /// <summary>
    /// Asks every open window to close, the top one first.
    /// </summary>
    public static void HideAllWindows()
    {
        for (int i = _openWindows.Count - 1; i >= 0; --i)
        {
            if (i >= _openWindows.Count || _openWindows[i]._hiding)
            {
                continue;
            }

            iWindow window = _openWindows[i]._window;
            FullScreenWindow fsw = window as FullScreenWindow;
            if (fsw != null)
            {
                fsw.HideOrHideImmediately(true);
            }
            else
            {
                window.Hide();
            }
        }
    }

    private static OpenWindow Find(iWindow window)
    {
        return _openWindows.Find(w => w._window == window);
    }

    private static OpenWindow Top()
    {
        return _openWindows.Count > 0 ? _openWindows[_openWindows.Count - 1] : null;
    }

    private static bool AnyBlack()
    {
        return _openWindows.Exists(w => w._black && !w._hiding);
    }

    #endregion

    #region Lifecycle

    public virtual void Awake()
    {
        if (_sExpandFromPosition != null)
        {
            _expandFromPosition = _sExpandFromPosition;
            _sExpandFromPosition = null;
        }

        _homePosition = transform.localPosition;
        _homeScale = transform.localScale;
        _homeRotation = transform.localRotation;

        // Nothing shows until the window has loaded and animates in.
        transform.localScale = Vector3.zero;
    }

    public virtual void Start()
    {
        _started = true;
        if (_loaded || !_waitForLoading)
        {
            _loaded = true;
            StartCoroutine(ShowCor());
        }
    }

    /// <summary>
    /// The subclass has everything in place: the window shows (after Start, if that has not run).
    /// </summary>
    public void DoneLoading()
    {
        if (_loaded)
        {
            return;
        }

        _loaded = true;
        if (_started)
        {
            StartCoroutine(ShowCor());
        }
    }

    public virtual void OnDestroy()
    {
        // A window destroyed from outside still leaves the registry.
        if (_registered)
        {
            _registered = false;
            WindowIsHidden(this);
        }
    }

    private IEnumerator ShowCor()
    {
        _inStateTransition = true;
        _registered = true;
        WindowIsShowing(this, IsBlackEnabled());

        BeforeShow();

        if (_playOpenCloseSounds)
        {
            PlaySound(true);
        }

        yield return StartCoroutine(Animate(true));

        _shown = true;
        _showDone = true;
        _inStateTransition = false;
        _windowOpenTime = Time.time;

        // The click that asked for this window set UiManager's transition; the window is open now.
        if (UiManager.instance != null)
        {
            UiManager.instance.SetInStateTransition(false);
        }

        AfterShow();
    }

    protected virtual void BeforeShow()
    {
    }

    protected virtual void AfterShow()
    {
    }

    protected virtual void BeforeClose()
    {
    }

    /// <summary>
    /// True keeps the window open; a subclass says so while it has work in progress.
    /// </summary>
    protected virtual bool Advance()
    {
        return false;
    }

    #endregion

    #region Hiding

    public virtual void Hide()
    {
        Hide(false);
    }

    /// <summary>
    /// Closes the window with its out transition, unless it is not fully shown yet, or Advance
    /// keeps it open (overrideAdvance closes it anyway). runPendingActions runs the close callbacks.
    /// </summary>
    public virtual void Hide(bool overrideAdvance = false, bool runPendingActions = true)
    {
        if (!_shown || _inStateTransition)
        {
            return;
        }

        if (!overrideAdvance && Advance())
        {
            return;
        }

        StartCoroutine(HideCor(runPendingActions));
    }

    /// <summary>
    /// Closes the window at once, without a transition and whatever state it is in.
    /// </summary>
    public void HideImmediately()
    {
        if (_closed)
        {
            return;
        }

        StopAllCoroutines();
        StartClosing();
        Close(true);
    }

    /// <summary>
    /// Hides with the transition when the window is fully shown, otherwise at once.
    /// </summary>
    public void HideOrHideImmediately(bool overrideAdvance)
    {
        if (_shown && !_inStateTransition)
        {
            Hide(overrideAdvance);
        }
        else
        {
            HideImmediately();
        }
    }

    public void CloseButtonOnClick()
    {
        Hide();
    }

    private IEnumerator HideCor(bool runPendingActions)
    {
        StartClosing();

        if (_playOpenCloseSounds)
        {
            PlaySound(false);
        }

        yield return StartCoroutine(Animate(false));

        Close(runPendingActions);
    }

    private void StartClosing()
    {
        _inStateTransition = true;
        _shown = false;

        if (_closing)
        {
            return;
        }

        _closing = true;
        BeforeClose();

        if (_registered)
        {
            WindowIsHiding(this);
        }
    }

    private void Close(bool runPendingActions)
    {
        _closed = true;
        Destroy(gameObject);

        if (_tween != null)
        {
            _tween.Kill();
            _tween = null;
        }

        // Closed before it finished showing: the transition its opening began ends here.
        if (!_showDone && _registered && UiManager.instance != null)
        {
            UiManager.instance.SetInStateTransition(false);
        }

        if (_registered)
        {
            _registered = false;
            WindowIsHidden(this);
        }

        if (runPendingActions && _onClose != null)
        {
            Action onClose = _onClose;
            _onClose = null;
            onClose();
        }
    }

    public void AddOnCloseCallback(Action cb)
    {
        _onClose += cb;
    }

    #endregion

    #region Transitions

    private IEnumerator Animate(bool showing)
    {
        Transform t = transform;
        Vector3 shownScale = _homeScale * (Brain._aspectRatio < 1.6f ? _tabletSizeAdjustment : 1f);

        FullScreenWindowAnimator animator = GetComponent<FullScreenWindowAnimator>();
        if (animator != null)
        {
            t.localScale = shownScale;
            yield return showing ? animator.Show(this) : animator.Hide(this);
            yield break;
        }

        TransitionType type = showing ? _transitionIn : _transitionOut;
        Vector3 hiddenPosition = _homePosition;
        Vector3 hiddenScale = shownScale;
        Quaternion hiddenRotation = _homeRotation;

        switch (type)
        {
            case TransitionType.scale:
                hiddenScale = Vector3.zero;
                if (_expandFromPosition != null && t.parent != null)
                {
                    hiddenPosition = t.parent.InverseTransformPoint(_expandFromPosition.position);
                }
                else if (_expandFromPosition != null)
                {
                    hiddenPosition = _expandFromPosition.position;
                }
                break;
            case TransitionType.flip:
                hiddenRotation = _homeRotation * Quaternion.Euler(0f, 90f, 0f);
                break;
            case TransitionType.slide:
                hiddenPosition = _homePosition + new Vector3(0f, -SLIDE_DISTANCE, 0f);
                break;
        }

        if (type == TransitionType.none)
        {
            t.localPosition = _homePosition;
            t.localScale = showing ? shownScale : Vector3.zero;
            t.localRotation = _homeRotation;
            yield break;
        }

        Vector3 fromPosition = showing ? hiddenPosition : t.localPosition;
        Vector3 toPosition = showing ? _homePosition : hiddenPosition;
        Vector3 fromScale = showing ? hiddenScale : t.localScale;
        Vector3 toScale = showing ? shownScale : hiddenScale;
        Quaternion fromRotation = showing ? hiddenRotation : t.localRotation;
        Quaternion toRotation = showing ? _homeRotation : hiddenRotation;

        float time = 0f;
        _tween = DOTween.To(x => time = x, 0f, 1f, TRANSITION_TIME).SetEase(showing ? Ease.OutBack : Ease.InBack).OnUpdate(() =>
        {
            t.localPosition = Vector3.LerpUnclamped(fromPosition, toPosition, time);
            t.localScale = Vector3.LerpUnclamped(fromScale, toScale, time);
            t.localRotation = Quaternion.Slerp(fromRotation, toRotation, Mathf.Clamp01(time));
        });
        yield return _tween.WaitForCompletion();
        _tween = null;

        t.localPosition = toPosition;
        t.localScale = toScale;
        t.localRotation = toRotation;
    }

    private void PlaySound(bool opening)
    {
        if (AudioPlayer.instance == null || AudioPlayer.instance._globalAudio == null)
        {
            return;
        }

        FCSoundClip clip = opening ? AudioPlayer.instance._globalAudio._menuSlideOpenIn : AudioPlayer.instance._globalAudio._menuSlideClosedOut;
        if (clip != null && clip._audioClip != null)
        {
            AudioPlayer.instance.PlaySoundEffect(clip);
        }
    }

    #endregion

    #region iWindow

    /// <summary>
    /// Turns every button of the window on or off.
    /// </summary>
    public void SetButtonStatus(bool status)
    {
        foreach (Selectable button in GetComponentsInChildren<Selectable>(true))
        {
            button.interactable = status;
        }

        foreach (tk2dButton button in GetComponentsInChildren<tk2dButton>(true))
        {
            button.enabled = status;
        }
    }

    public virtual void SetBlackStatus(bool status)
    {
        if (UiManager.instance != null)
        {
            UiManager.instance.SetBlackStatus(status, true, TRANSITION_TIME);
        }
    }

    public bool StillShowTopBar()
    {
        return _stillShowTopBar;
    }

    public bool CanCloseFromBlackClick()
    {
        return _closeFromBlackClick && _shown && !_inStateTransition;
    }

    public bool Shown()
    {
        return _shown;
    }

    public bool IsBlackEnabled()
    {
        return _useBlack;
    }

    /// <summary>
    /// Another window opened on top: this one takes no taps until it is on top again.
    /// </summary>
    public virtual void LostFocus()
    {
        SetButtonStatus(false);
    }

    public virtual void GainedFocus()
    {
        SetButtonStatus(true);
    }

    public virtual bool HasCustomPendingSkuMessage()
    {
        return false;
    }

    #endregion
}
