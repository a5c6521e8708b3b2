/*
 * Manages one lobby tile through its whole cycle. It loads the card art for its theme, either from
 * local resources or from a downloaded asset bundle, and places it under the animation root;
 * ClearTile later removes it and puts the placeholder back. Each asynchronous callback checks the
 * _cleared and _loadingAborted flags, so art that arrives after the tile was cleared or reassigned
 * is thrown away. Once the art is placed, the lock state, tags, mastery stars and jackpot display
 * are worked out from player data. A click passes a long series of gates and then either enters
 * the theme through a coroutine that locks the lobby, or first downloads it while a progress
 * animation is shown.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

using System.Collections;
using System;

using DG.Tweening;

/// <summary>
/// Class that holds info about a lobby tile.
/// Allows the theme it represents to be loaded and unloaded.
/// </summary>
public class UITileNew : MonoBehaviour,
IPointerClickHandler,
IPointerDownHandler,
IDropHandler
 {

    /// <summary>
    /// Its interactable flag is recomputed by ResetTag and by OnPointerDown. ReplacePromoTileArt
    /// swaps its click event.
    /// </summary>
    public Button _button;
    /// <summary>
    /// Shown whenever the tile has no art. OnPointerClick ignores clicks while it is active, unless
    /// loading was aborted.
    /// </summary>
    public GameObject _placeholderCard;
    /// <summary>
    /// Parent of every piece this tile creates: card, border, tags and stars. SetUpForSlideIn and
    /// SlideIn move it, and SetVisibleStatus turns it on and off.
    /// </summary>
    public RectTransform _animationRoot;
    public GameObject _tournamentNode;
    /// <summary>
    /// The tag, the secondary tag and the stars are created by this tile, and ClearTile destroys
    /// them.
    /// </summary>
    private GameObject _themeTagGO;
    private GameObject _secondaryTagGO;
    private GameObject _masteryStars;
    private UILobby _lobby;
    private Transform _border;
    /// <summary>
    /// Pending resource load. While it is non-null, SetThemeTileArt refuses to start another load,
    /// and ClearTile returns early without touching the art.
    /// </summary>
    private GameObjectLoadingRequest _goRequest;
    /// <summary>
    /// Set when a click starts a theme download. It is cleared on download success or error, or
    /// when the entry coroutine begins.
    /// </summary>
    private bool _waitingForDownload;
    private DownloadRequestCallbackGroup _callbacks;
    /// <summary>
    /// Asset bundle request kept while the card is read from the bundle. ClearTile hands it back
    /// through DoneWithAssetBundle.
    /// </summary>
    private DownloadRequest _dlRequest;
    private bool _isVisible;
    private bool _locked;
    /// <summary>
    /// True only while this tile has set UiManager's state-transition flag, so every path that
    /// resets the flag clears only what this tile set.
    /// </summary>
    private bool _inStateTransition;
    /// <summary>
    /// Set in OnPointerDown when the lobby scrolls faster than the high-speed threshold.
    /// OnPointerClick then rejects the click.
    /// </summary>
    private bool _speedLocked;
    /// <summary>
    /// True while no art is attached: after SetTileInitial, SetPromoTileArt or ClearTile.
    /// SetTileArt sets it to false once the art is built.
    /// </summary>
    private bool _cleared;
    /// <summary>
    /// Set by ClearTile so that loads still in flight drop their results. Each new load request
    /// resets it.
    /// </summary>
    private bool _loadingAborted;
    /// <summary>
    /// Stays false until the first TournamentsUpdated call. SetTileArt passes its negation as the
    /// jackpot counter override.
    /// </summary>
    private bool _doneProgressiveSetup;
    private bool _canAnimate;
    /// <summary>
    /// Time of the last accepted pointer down. OnDrop only treats a drop as a click if more than
    /// 0.05 s have passed since then.
    /// </summary>
    private float _lastClickTime;
    /// <summary>
    /// Position given in SetTileInitial. It picks the rotator index and is stored as the lobby's
    /// last theme index when the theme is entered.
    /// </summary>
    private int _order;
    /// <summary>
    /// Tags whose tiles skip the pointer-down logic, and that do not open the key window when a
    /// locked tile is clicked.
    /// </summary>
    private List<ThemeSelectorTags.TagType> _nonClickableTags = new List<ThemeSelectorTags.TagType> {
        ThemeSelectorTags.TagType.ComingSoon,
        ThemeSelectorTags.TagType.UnlockLevel
    };
    /// <summary>
    /// Id given to both slide-in tweens, so OnDestroy can kill them all with one call.
    /// </summary>
    const string TILE_TWEEN_TAG = "tile slide in";
    private Coroutine _jackpotCor;
    /// <summary>
    /// The entry coroutine while it runs. A non-null value blocks a second start and tells
    /// OnDisable to release the lobby locks.
    /// </summary>
    private IEnumerator _playButtonClickedDownloadCor;

    public SlotMachineLobbyConfig _theme { get; set; }
    public ThemeSpecificSettings _settings { get; set; }

    public ThemeSelectorCard _lobbyCard { get; private set; }
    public ThemeSelectorCardRotator _rotator { get; set; }
    public bool _isPromo { get; set; }
    public int _siblingIndex { get; set; }
    public bool _addToQueue { get; set; }
    public bool _enterAfterArtLoad { get; set; }
    public DownloadAnimationControllerBase _downloadAnimation { get; set; }

    /// <summary>
    /// Virtual so subclasses can change how the lock is reported. The field behind it is set by
    /// ResetLockedStatus.
    /// </summary>
    public virtual bool _isLocked {
        get { return _locked; }
        set { _locked = value; }
    }

    public bool IsCleared { get { return _cleared; } }


    /// <summary>
    /// Cached transform, used for sibling index, screen position and parenting the download
    /// animation.
    /// </summary>
    public Transform _t { get; private set; }


    /// <summary>
    /// The tile starts locked until ResetLockedStatus runs after the art loads. It also subscribes
    /// to sibling order changes, and OnDestroy removes that subscription.
    /// </summary>
    void Awake() {

        _t = transform;
        LobbyConfig lobbyConfig = GameSettings.instance._lobby;
        _locked = true;

        _lobby = UILobby.instance;
        _lobby.OnSiblingOrderChanged += onSiblingOrderChanged;
        // Scale is chosen by aspect ratio. For example, 16:9 is about 1.78, which is at least 1.6,
        // so the custom scale is used; 4:3 is about 1.33, so the tablet scale is used.
        if (Brain._aspectRatio >= 1.6f) {
            if (lobbyConfig._useCustomScale) {
                _t.localScale = lobbyConfig._customScale;
            }
        } else if (lobbyConfig._useCustomScaleTablet) {
            _t.localScale = lobbyConfig._customScaleTablet;
        }
    }
    
    /// <summary>
    /// Records the starting sibling index and subscribes for the first tournament update.
    /// </summary>
    void Start() 
    {
        _siblingIndex = _t.GetSiblingIndex();
        _doneProgressiveSetup = false;
        TournamentDataManager.instance.TournamentsUpdated += TournamentsUpdated;

    }

    public void SetVisibleStatus(bool status)
    {
        _isVisible = status;
		if(_animationRoot != null)
			_animationRoot.gameObject.SetActive(status);
    }

    /// <summary>
    /// Runs once: it unsubscribes at the end. If the card is already loaded, the jackpot is applied
    /// now; otherwise SetTileArt queries it when the art arrives.
    /// </summary>
    void TournamentsUpdated(Tournament[] tournaments)
    {
        if (_theme != null && _lobbyCard != null)
        {
            if (!_theme._forceNoJackpot)
            {
                SetProgressive(TournamentDataManager.instance.TryGetProgressiveTournament(_theme._id));
            }
        }

        TournamentDataManager.instance.TournamentsUpdated -= TournamentsUpdated;
        _doneProgressiveSetup = true;
    }


    /// <summary>
    /// Sets the settings and theme for this tile
    /// </summary>
    /// <param name="theme">Theme.</param>
    /// <param name="settings">Settings.</param>
    public void SetTileInitial(SlotMachineLobbyConfig theme, ThemeSpecificSettings settings, LobbyCardSettings cardSettings, int order) {

        // Binds the theme data and marks the tile cleared. That is the state SetThemeTileArt needs
        // before it starts a load.
        _theme = theme;
        _settings = settings;
        _cleared = true;
        _order = order;
        _inStateTransition = false;

        gameObject.name = _theme._id;
    }
    

    /// <summary>
    /// Sets up the tile with the correct theme art.
    /// </summary>
    public bool SetThemeTileArt() {
        // Returns true only when a new request was sent. It returns false while a load or bundle
        // is pending, when art is already present, or when a local load request object still
        // exists.
        if (_goRequest != null && _goRequest._coroutine != null) return false;
        if (_dlRequest != null) return false;

        _addToQueue = false;

        if (!_cleared) return false;
        _loadingAborted = false;

        // Themes not marked _DlLobby load their card from local resources. Otherwise the card is
        // downloaded as an asset bundle.
        if (_theme != null && !_theme._DlLobby) {
            string resName = GameSettings.instance._lobby.GetLobbyCardResourceName(_theme._id);
            if (_goRequest == null) {
                _goRequest = AsynchronousLoadingManager._instance.RequestGameObjectLoad(resName, false, OnLobbyCardResourceLoaded, null, true);
                return true; // request was sent
            }
        }
        else {
            // Both callbacks check that the request still matches this theme and that the tile was
            // neither aborted nor filled in the meantime. On success the bundle is loaded; once it
            // is loaded, the card is read asynchronously. If the checks fail, the bundle is handed
            // back at once.
            DownloadRequestCallbackGroup callbacks = new DownloadRequestCallbackGroup() {
                _successCb = request => {
                    if (_theme._id == request._theme && !_loadingAborted && _cleared) {
                        _dlRequest = request;
                        request.LoadAssetBundle(DownloadRequestSource.ThemeSelector);
                    }
                    return true;
                },
                _assetBundleLoadedCb = request => {
                    if (_theme._id == request._theme && !_loadingAborted && _cleared) {
                        _dlRequest = request;
                        StartCoroutine(LoadCardFromAssetBundleAsync());
                    } else {
                        // this can happen if the card is immediately hidden after it's shown, but before it's loaded
                        request.DoneWithAssetBundle(DownloadRequestSource.ThemeSelector, true);
                        _dlRequest = null;
                    }
                }
            };
            DownloadManager.instance.DownloadLobbyCard(_theme._id, DownloadRequestSource.ThemeSelector, callbacks);
            return true; // request was sent
        }
        return false;
    }

    /// <summary>
    /// The asset name is "lobbycard-" plus the lowercased theme id; for example, id "Foo" gives
    /// "lobbycard-foo".
    /// </summary>
    IEnumerator LoadCardFromAssetBundleAsync() {
        string requestFile = string.Format("lobbycard-{0}", _theme._id.ToLower());
        AssetBundleRequest lobbyCardRequest = _dlRequest._assetBundle.LoadAssetAsync(requestFile);
        yield return lobbyCardRequest;

        // Checked again after the yield, because ClearTile may have run or the theme may have
        // changed while the asset loaded.
        if (_dlRequest != null && _theme._id == _dlRequest._theme && !_loadingAborted && _cleared) {
            OnLobbyCardResourceLoaded(lobbyCardRequest.asset as GameObject);
        }
    }

    /// <summary>
    /// Shared by local cards, bundle cards and promo cards. _goRequest is always reset at the end,
    /// so a later SetThemeTileArt can start a new load.
    /// </summary>
    private void OnLobbyCardResourceLoaded(GameObject go) {
        if (_loadingAborted || !_cleared) {
            FC.Debug.LogWarningFormat("UITileNew.SetThemeTileArt: Not running SetTileArt ({0}), _loadingAborted == {1} || _cleared == {2}",
                _isPromo ? "PromoCard" : _theme._id, _loadingAborted, _cleared);
        }
        else {
            ThemeSelectorCard prefab = go.GetComponent<ThemeSelectorCard>();
            SetTileArt(prefab);

            ThemeSelectorCardViewSwitcher switcher = go.GetComponent<ThemeSelectorCardViewSwitcher>();
            if (switcher != null) {
                // When the card has a view switcher, it is set up from the theme's lobby card
                // settings.
                switcher.InitFromSettings(GameSettings.instance.GetLobbyCardSettings(_theme._id));
            }
        }
        _goRequest = null;
    }

    /// <summary>
    /// Marks the tile as a promo and as cleared before loading, so that OnLobbyCardResourceLoaded
    /// accepts the result. The name is used as given, not lowercased.
    /// </summary>
    public void SetPromoTileArt(string name, int order) {
        _isPromo = true;
        _loadingAborted = false;
        _cleared = true;
        _goRequest = AsynchronousLoadingManager._instance.RequestGameObjectLoad(string.Format("lobbycard-{0}", name), false, OnLobbyCardResourceLoaded, null, true);
    }

    private void OnPromoCardResourceLoaded(GameObject go) {
        ThemeSelectorCard prefab = go.GetComponent<ThemeSelectorCard>();
        SetTileArt(prefab);
        _goRequest = null;
    }

    /// <summary>
    /// Label used only in the log message of SetTileArt.
    /// </summary>
    private string ThemeId {
        get { return _isPromo ? "Promo": (_theme==null ? "NULL":_theme._id); }
    }

    private void SetTileArt(ThemeSelectorCard prefab) {

        // A loaded object without a ThemeSelectorCard leaves the tile cleared, with the
        // placeholder still showing.
        if (prefab == null) {
            FC.Debug.LogError("Lobby card is null " + gameObject.name + ": " + ThemeId);
            return;
        }

        Transform border = prefab._border;
        // In slots vacation mode, a generic border from Resources replaces the card's own border.
        if (GameSettings.instance._isSlotsVacation) {
            border = Resources.Load("sv-generic-border", typeof(Transform)) as Transform;
        }

        if (border != null) {
            _border = FCUtils.InstantiateAsChild(border.transform, _animationRoot);
        }

        // Sibling order decides the draw order of UI elements, later ones drawn on top. The card
        // goes first, then the border goes first, so the border ends up behind the card, and the
        // tag is moved to the end so it sits on top.
        Transform prefab2 = FCUtils.InstantiateAsChild(prefab.transform, _animationRoot);
        prefab2.SetAsFirstSibling();
        _lobbyCard = prefab2.GetComponent<ThemeSelectorCard>();
        prefab2.SetAsFirstSibling();
        
        if (_border != null) {
            _border.SetAsFirstSibling();
        }

        if (_themeTagGO != null) {
            _themeTagGO.transform.SetAsLastSibling();
        }

        // Themes that force no jackpot get an empty progressive. Otherwise the live tournament is
        // used, and if there is none, the jackpot key and amount stored in the persisted log for
        // this theme are used.
        if (!_isPromo) {
            if (_theme._forceNoJackpot)
            {
                SetProgressive(null, false);
            }
            else
            {
                var kp = TournamentDataManager.instance.TryGetProgressiveTournament(_theme._id);
                SetProgressive(kp, !_doneProgressiveSetup);

                if (kp == null && DataPersister.instance != null)
                {
                    var logInfo = DataPersister.instance._log;
                    if (logInfo != null && logInfo.jackpotThemeToKey != null && logInfo.jackpotThemeToKey.ContainsKey(_theme._id))
                    {
                        string key = logInfo.jackpotThemeToKey[_theme._id];
                        double amount = logInfo.jackpotAmounts[_theme._id];
                        SetProgressive(key, amount);
                    }
                }
            }
        }

        if (!GameSettings.instance._isSlotsVacation && _lobby._config._animatedCards) {

            ThemeSelectorCard card = _lobbyCard.GetComponent<ThemeSelectorCard>();
            if (card != null) {

                if (card._mask != null) {
                    // Gives the mask a power-of-two id from the sibling index modulo 8. For
                    // example, sibling 11 gives 11 % 8 = 3, and 2^3 = 8, so ids range from 1 to
                    // 128.
                    int id = _siblingIndex % 8;
                    id = (int)Mathf.Pow(2, id);
                    card._mask.SetUniqueId(id);
                }

                if (!_lobby._config._disableCardsAnimationRotations && !_isPromo) {
                    if (card != null && card._animationRoot != null) {

                        // The rotator index spreads cards over the rotation slots. For example,
                        // order 7 with 3 cards per rotation gives index 1. It starts stopped and
                        // only rotates if animation is already allowed.
                        int rotations = _lobby._cardsPerAnimationRotation;
                        _rotator = card._animationRoot.gameObject.AddComponent<ThemeSelectorCardRotator>();
                        _rotator._index = (_order % rotations);

                        _rotator.FillArrays(card.gameObject);
                        _rotator.tile = this;
                        _rotator.SetState(false);
                        if (_canAnimate) {
                            _rotator.ToggleRotation(true);
                        }
                    }
                }
            }
        }

        // Order matters here: _cleared must become false before ResetTag and SetMasteryStars,
        // which return early on cleared tiles. ResetLockedStatus must run before both, because
        // they read the lock.
        HidePlaceholder();
        _cleared = false;
        _addToQueue = false;
        if (!_isPromo) {
            _lobby._tilesLoaded++;
        }
        ResetLockedStatus();
        SetMasteryStars();
        ResetTag();

        if (_tournamentNode != null) {
            _tournamentNode.SetActive(true);
        }

        // A newly filled tile shows itself only if its position is within the widened screen
        // bounds.
        if (!_isVisible) {
            SetVisibleStatus(!IsTileOffScreen());
        }

        // A click that was deferred until the art was ready is replayed now. A null event passes
        // the right-button check in OnPointerClick.
        if (_enterAfterArtLoad) {
            _enterAfterArtLoad = false;
            OnPointerClick(null);
        }
    }


    private void onSiblingOrderChanged() {
        _siblingIndex = _t.GetSiblingIndex();
    }


    private void Update()
    {
    }

    /// <summary>
    /// The flag is stored so that a rotator created later in SetTileArt follows the current
    /// setting.
    /// </summary>
    public void ToggleAnimationAllowed(bool state) {
        if (state) {
            _canAnimate = true;
            if (_rotator != null) {
                _rotator.ToggleRotation(true);
            }
        }
        else {
            _canAnimate = false;
            if (_rotator != null) {                
                _rotator.ToggleRotation(false);
            }
        }
    }
	
	/// <summary>
	/// Assigns the prefab button's click event object to this tile's button, so clicks on this tile
	/// call the prefab's listeners.
	/// </summary>
	public void ReplacePromoTileArt(GameObject promoArtPrefab) {
		Button promoArtScript = promoArtPrefab.GetComponent<Button>();
		
		_button.onClick = promoArtScript.onClick;
	}
	

    /// <summary>
    /// Aborts loads in flight first. While a resource load is pending, the load is stopped only
    /// when the lobby is hiding, and the method returns either way without touching the art. An
    /// asset bundle is handed back even if no art was built from it.
    /// </summary>
    public void ClearTile(bool hidingLobby = false, bool clearUnusedResources = true) {

        _loadingAborted = true;

        if (_goRequest != null) {
            if (hidingLobby) {
                AsynchronousLoadingManager._instance.StopGameObjectLoad(_goRequest);
                _goRequest = null;
            }
            return;
        }
        
        if (_dlRequest != null) {
            _dlRequest.DoneWithAssetBundle(DownloadRequestSource.ThemeSelector, clearUnusedResources);
            _dlRequest = null;
        }

        // Without art there is nothing to destroy, and the loaded-tile counter is not touched.
        if (_cleared) return;

        if (_lobbyCard != null) {
            Destroy(_lobbyCard.gameObject);
            _lobbyCard = null;
        }

        if (_themeTagGO != null) {
            Destroy(_themeTagGO);
            _themeTagGO = null;
        }
        if (_secondaryTagGO != null) {
            Destroy(_secondaryTagGO);
            _secondaryTagGO = null;
        }

        if (_border != null) {
            Destroy(_border.gameObject);
            _border = null;
        } 

        if (_masteryStars != null) {
            Destroy(_masteryStars);
            _masteryStars = null;
        }

        if (_tournamentNode != null) {
            _tournamentNode.SetActive(false);
        }

        if (_rotator != null) {
            _rotator.ToggleRotation(false);
            _rotator = null;
        }

        // Returns the tile to the state SetThemeTileArt expects: placeholder shown, cleared, not
        // animating and without a download animation.
        ShowPlaceholder();
        _cleared = true;
        _addToQueue = false;
        _lobby._tilesLoaded--;

        _inStateTransition = false;

        _canAnimate = false;

        HideStatus();

        UiManager.instance.UnloadAssets(0f, false);
    }


    /// <summary>
    /// Clears any art so the lobby's loaded-tile count and asset bundle are released, then removes
    /// the subscription and tweens.
    /// </summary>
    void OnDestroy() {
        if (!_cleared) {
            ClearTile();
        }
        _lobby.OnSiblingOrderChanged -= onSiblingOrderChanged;        
        DOTween.Kill(TILE_TWEEN_TAG, true);
    }

    /// <summary>
    /// Unity stops a behaviour's coroutines when its object is deactivated, so the entry
    /// coroutine's own cleanup would never run.
    /// </summary>
    void OnDisable() {
        // An entry coroutine stopped by deactivation hands back the lobby locks it took.
        if (_playButtonClickedDownloadCor != null) {
            _playButtonClickedDownloadCor = null;
            _lobby._locked = false;
            _lobby.LockScrolling(false);
            if (_inStateTransition) {
                _inStateTransition = false;
                UiManager.instance.SetInStateTransition(false);
            }
        }
    }

    public void HidePlaceholder() {
        if (_placeholderCard != null) {
            _placeholderCard.SetActive(false);
        }
    }

    public void ShowPlaceholder() {
        if (_placeholderCard != null) {
            _placeholderCard.SetActive(true);
        }
    }
    

    /// <summary>
    /// Determines whether this card is locked or unlocked
    /// </summary>
    public void ResetLockedStatus() {

        // Promo tiles are never locked. Coming-soon themes stay locked even if unlocked elsewhere.
        // Otherwise, any one of machine data, promo unlock or the VIP all-themes flag unlocks the
        // tile.
        if (_isPromo) {
            _locked = false;
            return;
        }

        if (_theme._TagType == ThemeSelectorTags.TagType.ComingSoon) {
            _locked = true;
            return;
        }

        if (DataPersister.instance._data.IsMachineUnlocked(_theme._id) ||
            PromoManager.instance.IsThemeUnlocked(_theme._id) ||
            Brain.instance._vipManagerModel.AllThemesUnlocked)
        {

            _locked = false;
        } else {
            _locked = true;
        }
    }


    /// <summary>
    /// Changes the tag (text at the bottom of the tile) depending on the unlock status
    /// </summary>
    public void ResetTag() {

        // Promo tiles and tiles without art get no tag. The secondary tag is refreshed before the
        // lock checks so it is set in every case.
        if (_isPromo || _cleared) return;

        SetSecondaryTag(_theme._SecondaryTagType);

        if (!_locked) {
            _button.interactable = true;
            SetTag(ThemeSelectorTags.TagType.None);
            return;
        }

        if (_theme._TagType == ThemeSelectorTags.TagType.ComingSoon) {
            _button.interactable = false;
            SetTag(ThemeSelectorTags.TagType.ComingSoon);
            return;
        }

        // With settings, the level is checked first and then the keys. canBuy is decided by the
        // key check, because both of its branches assign it.
        if (_settings != null) {

            ThemeSelectorTags.TagType tag = ThemeSelectorTags.TagType.None;
            string text = string.Empty;
            object data = null;

            int nextKeyPrice = Brain.instance._keyManager.NextMachineUnlockKeyCost(_theme._id);
            int privateCredits = Brain.instance._keyManager._keys;
            int level = -1;
            // With no player data the level stays -1, so any positive unlock level fails.
            if (DataPersister.instance._data != null)
            {
                level =(int) DataPersister.instance._data.xpLevel;
            }

            int cardUnlockLevel = _settings._unlockLevel;

            bool canBuy = false;
            bool levelSuffices = false;
            // Example: unlock level 10 and player level 8 give the UnlockLevel tag with "Unlock at
            // Level 10". If keys are also short, the tag becomes NeedsMoreKeys but keeps that
            // text. With level 12 and enough keys, the tag is UnlockNow.
            if (_settings.RequiresLevel()) {
                if (cardUnlockLevel != 0) {
                    if (level >= cardUnlockLevel) {
                        canBuy = true;
                        levelSuffices = true;
                    }
                    else {
                        levelSuffices = false;
                        tag = ThemeSelectorTags.TagType.UnlockLevel;
                        text = "Unlock at Level " + cardUnlockLevel;
                        data = cardUnlockLevel;
                    }
                }
                else {
                    levelSuffices = true;
                }
            }
            else {
                levelSuffices = true;
            }

            if (_settings.RequiresKeys()) {
                if (privateCredits >= nextKeyPrice) {
                    canBuy = true;
                }
                else {
                    canBuy = false;
                    tag = ThemeSelectorTags.TagType.NeedsMoreKeys;
                }
            }
            else {
                canBuy = true;
            }

            // The button is interactable only when both the level and the key checks pass.
            if (canBuy && levelSuffices) {
                tag = ThemeSelectorTags.TagType.UnlockNow;
                text = "";
                _button.interactable = true;
            } else {
                _button.interactable = false;
            }

            SetTag(tag, text, data);
        }
        else {
            _button.interactable = true;
            KeyManager keyManager = Brain.instance._keyManager;
            int amount = keyManager.NextMachineUnlockKeyCost(_theme._id);
            if (keyManager._keys < amount) {
                string text = string.Format("NEEDS {0} KEY{1}", amount, amount == 1 ? "" : "S");            
                SetTag(ThemeSelectorTags.TagType.NeedsMoreKeys, text, amount);
            } else {
                SetTag(ThemeSelectorTags.TagType.UnlockNow);
            }
        }
    }
   

    /// <summary>
    /// Sets the tag (text shown at the bottom of the card)
    /// </summary>
    /// <param name="tag">Tag Type</param>
    private void SetTag(
        ThemeSelectorTags.TagType tag,
        string text = "",
        object userData = null)
    {

        // None removes the current tag. If the provider or the tag art is missing, the current tag
        // stays as it is.
        if (tag == ThemeSelectorTags.TagType.None) {
            if (_themeTagGO != null) {
                Destroy(_themeTagGO);
            }
            return;
        }
        if(ThemeTagsArtProvider.instance == null) {
            return;
        }

        ThemeSelectorTags.ThemeSelectorTagArt prefab = ThemeTagsArtProvider.instance.GetTag(tag);
        if (prefab == null || prefab._tagPrefab == null) {
            return;
        }

        if (_themeTagGO != null) {
            Destroy(_themeTagGO);
        }

        Transform newTag = FCUtils.InstantiateAsChild(prefab._tagPrefab, _animationRoot.transform);
        newTag.localPosition = _lobby._config._tagPos;
        newTag.SetAsLastSibling();


        // Tall cards place the level tag lower
        if (tag == ThemeSelectorTags.TagType.UnlockLevel) {

            LobbyCardSettings settings = GameSettings.instance.GetLobbyCardSettings(_theme._id);
            if (settings != null &&
                settings._style == ThemeSelectorCardViewSwitcher.Style.Tall) {

                newTag.localPosition += new Vector3(0, -268, 0);
            }
        }

        _themeTagGO = newTag.gameObject;

        // Only the first TextBoxProxy, including inactive ones, gets the text.
        TextBoxProxy[] textComponents = _themeTagGO.GetComponentsInChildren<TextBoxProxy>(true);
        TextBoxProxy text2D = null;
        if (textComponents != null && textComponents.Length > 0) {
            text2D = textComponents[0];
        }

        if (text2D != null) {
            // Text from the tag art wins over the passed text. %LEVEL_COST% is replaced with the
            // integer user data; for example, 10 gives "10", and null gives an empty string.
            if (prefab._text != string.Empty) {

                string msg = prefab._text;
                if (msg.Contains("%LEVEL_COST%")) {
                    string str = string.Empty;
                    if(userData != null) {
                        str = ((int)userData).ToString();
                    }

                    msg = msg.Replace("%LEVEL_COST%", str);
                }
                text2D.text = msg;
            }
            else if (text != string.Empty) {
                text2D.text = text;
            }


        }
    }

    /// <summary>
    /// Sets a secondary tag (shown at the bottom of the card)
    /// </summary>
    /// <param name="tag">Tag Type</param>
    private void SetSecondaryTag(ThemeSelectorTags.TagType tag) {

        // When the secondary tag is None and one exists, it is destroyed. Otherwise any tag art
        // found replaces the current secondary tag at the configured position.
        if (tag == ThemeSelectorTags.TagType.None && _secondaryTagGO != null) {
            Destroy(_secondaryTagGO);
            return;
        }

        if(ThemeTagsArtProvider.instance == null) {
            return;
        }

        ThemeSelectorTags.ThemeSelectorTagArt prefab = ThemeTagsArtProvider.instance.GetTag(tag);
        if (prefab != null && prefab._tagPrefab != null) {
            if (_secondaryTagGO != null) {
                Destroy(_secondaryTagGO);
            }

            Transform newTag = FCUtils.InstantiateAsChild(prefab._tagPrefab, _animationRoot.transform);
            newTag.localPosition = _lobby._config._secondaryTagPos;
            _secondaryTagGO = newTag.gameObject;
        }
    }

    /// <summary>
    /// Changes to mastery stars sprite that needs to be shown (bronze,silver,gold)
    /// </summary>
    #region  mastery stars

    public void SetMasteryStars() {

        // Rebuilt from scratch on each call. Stars appear when the provider asks for them on every
        // card or when the tile is unlocked, so ResetLockedStatus must run first.
        if (_isPromo || _cleared) return;

        if (_masteryStars != null) {
            Destroy(_masteryStars);
            _masteryStars = null;
        }

        if (ThemeTagsArtProvider.instance != null) {
            
            if (ThemeTagsArtProvider.instance._alwaysShowMasterStars || !_isLocked) {

                MasteryStarsView prefab = ThemeTagsArtProvider.instance._masterStarsPrefab;
                if (prefab != null) {                    
                    Transform newStarsTransform = FCUtils.InstantiateAsChild(prefab.transform, _animationRoot.transform);
                    
                    newStarsTransform.localPosition = _lobby._config._masteryStarsPos;
                    newStarsTransform.SetAsLastSibling();
                    _masteryStars = newStarsTransform.gameObject;

                    MasteryStarsView stars = _masteryStars.GetComponent<MasteryStarsView>();
                    if (stars != null) {
                        if (_theme != null) {
                            stars.SetUpLobbyCardPrefab(_theme._id);
                        }
                        else {
                            FC.Debug.LogError("theme is null", this);
                        }
                    }
                    else
                        FC.Debug.LogError("Component in mastery stars is null.");
                }
                else {
                    FC.Debug.LogError("Mastery stars prefab is null");
                }
            }
        }
    }   
    #endregion

    /// <summary>
    /// Live tournament version. It passes an empty key, and the override can force the counter to
    /// show.
    /// </summary>
    void SetProgressive(Tournament tournament, bool showCounterOverride = false)
    {
        _lobbyCard.SetProgressive(this, tournament, showCounterOverride, OnSetProgressive, string.Empty);
    }

    /// <summary>
    /// Persisted version: no tournament, and the stored key and amount are passed to the card.
    /// </summary>
    void SetProgressive(string key, double amount)
    {
        _lobbyCard.SetProgressive(this, null, false, OnSetProgressive, key, amount);
    }

    /// <summary>
    /// Callback the card calls after setting its jackpot. It stops the tag toggling coroutine if
    /// that is running.
    /// </summary>
    public void OnSetProgressive(JackpotCounter counter)
    {
        if (_jackpotCor != null)
        {
            StopCoroutine(_jackpotCor);
        }
    }

    /// <summary>
    /// Alternates the display: the counter shows for 5 s with the tag hidden, then the tag shows
    /// for 3 s with the counter hidden. It ends as soon as either object is destroyed and then
    /// resets _jackpotCor.
    /// </summary>
    IEnumerator ToggleJackpotTagCor(GameObject counter)
    {
        while (true)
        {
            if (counter == null) { break; }
            counter.SetActive(true);
            if (_themeTagGO == null) { break; }
            _themeTagGO.SetActive(false);
            yield return new WaitForSeconds(5f);
            if (_themeTagGO == null) { break; }
            _themeTagGO.SetActive(true);
            if (counter == null) { break; }
            counter.SetActive(false);
            yield return new WaitForSeconds(3f);
        }

        _jackpotCor = null;
    }


    /// <summary>
    /// Handles a click on the tile.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData) {
        // Right clicks are ignored. A null event counts as a left click, so code can simulate a
        // click.
        if (eventData != null && eventData.button == PointerEventData.InputButton.Right) {
            return;
        }

        if (_cleared) return;

        if (_theme != null && _theme._TagType == ThemeSelectorTags.TagType.ComingSoon) {
            return;
        }

        // Clicks are rejected during fast scrolling, and while the placeholder still covers a load
        // that was not aborted.
        if (_speedLocked ||
            (_placeholderCard != null && _placeholderCard.activeSelf && !_loadingAborted  ) ) {
            return;
        }

        // Tuning and tournament data must be loaded first. Otherwise a downloading dialog opens
        // instead.
        if (TuningDataManager.instance == null || !TuningDataManager.instance._tuningDataDownloaded) {
            Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.DownloadingTuningData, "clicked a lobby tile without tuning data");
            return;
        }

        if (!TournamentDataManager._dataLoaded) {
            Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.DownloadingTuningData, "clicked a lobby tile without tournament data");
            return;
        }

        if (_waitingForDownload) {
            ShowStatus();
        }


        // Feedback for locked tiles appears only while the lobby is not locked. For a clickable
        // tag it plays the locked sound and opens the key window. The window is skipped when
        // settings exist but need no keys, and it offers the unlock button only when the player
        // has enough keys.
        if (_isLocked && !_lobby._locked && _theme != null) {
            if (!_nonClickableTags.Contains(_theme._TagType)) {
                if (AudioPlayer.instance._globalAudio._themeLockedSound._audioClip != null) {
                    AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._themeLockedSound);
                }
                if (KeyManagerUI.instance != null) {
                    int amount = Brain.instance._keyManager.NextMachineUnlockKeyCost(_theme._id);
                    int currentKeys = Brain.instance._keyManager._keys;

                    bool showUnlockLevelButton = false;
                    bool showDialog = true;
                    if (_settings != null) {
                        if (_settings.RequiresKeys()) {
                            showUnlockLevelButton = amount <= currentKeys;
                        }
                        else {
                            showDialog = false;
                        }
                    }
                    else {
                        showUnlockLevelButton = amount <= currentKeys;
                    }

                    if (showDialog) {
                        KeyManagerUI.instance.ShowWindow(_theme._id, amount, showUnlockLevelButton, this);
                    }
                }

            }


            // Any running tween on the tag is killed and its scale reset, so repeated clicks start
            // from scale 1. Four yoyo loops of 0.1 s give two shrink-and-grow cycles, 0.4 s in
            // total, ending at scale 1.
            if (_themeTagGO != null) {
                DOTween.Kill(_themeTagGO.transform);
                _themeTagGO.transform.localScale = Vector3.one;
                _themeTagGO.transform.DOScale(0.95f, 0.1f).SetLoops(4, LoopType.Yoyo);
            }
        }

		// Any one of these conditions stops entry, including a locked tile, another tile's
		// download or an open fullscreen window.
		if(_waitingForDownload || _isLocked || !TournamentDataManager._dataLoaded || !UiManager.instance.CanLeaveLobby() || !gameObject.activeInHierarchy ||
		    _lobby._locked || UiManager.instance._currentFullScreenWindow != null || UiManager.instance._inStateTransition || _lobby._themeIsDownloading) {

            FC.Debug.Log("--------- " + gameObject.name + "clicked, waiting: " + _waitingForDownload + " / tdm first load: " + TournamentDataManager._dataLoaded + " / leave: " + UiManager.instance.CanLeaveLobby() + " / isLocked " + _isLocked + " / in trans: " + UiManager.instance._inStateTransition + 
			" / seeking: " + _lobby._locked +  " / _currentFullScreenWindow: " + (UiManager.instance._currentFullScreenWindow != null) + " / another theme downloading: " + _lobby._themeIsDownloading);

            return;
        }    
        

        if (_isPromo) {
            PromoTileClicked();
            return;
        }			
		
        // Set only once per tile; each exit path resets it through _inStateTransition.
        if (!_inStateTransition) {
            UiManager.instance.SetInStateTransition(true);
            _inStateTransition = true;
        }
        


        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);



        // A theme that is already downloaded, or that needs no download, is entered at once.
        // Otherwise a download starts: the callback group is reused across clicks, other tiles are
        // blocked through _themeIsDownloading, and the screen stays awake until success or error
        // restores the system setting.
        if (DownloadManager.instance.IsThemeDownloaded(_theme._id) || !_theme._DlSlot) {
            PlayButtonClickedDownload();
        } else {            
            UILobby.instance._startPlayingAfterJump = false;
            _waitingForDownload = true;

            if (_callbacks == null) _callbacks = new DownloadRequestCallbackGroup();
            _callbacks._successCb = DownloadSuccess;
            _callbacks._statusCb = DownloadStatus;
            _callbacks._errorCb = DownloadError;

			DownloadManager.instance.DownloadTheme(_theme._id, DownloadRequestSource.ThemeSelector, _callbacks);
            _lobby._themeIsDownloading = true;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }
    }

    /// <summary>
    /// Falls back to the credits button when the promo manager does not handle the click.
    /// </summary>
    void PromoTileClicked() {
        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);
		
        if (!PromoManager.instance.PromoTileClicked(_t)) {
            UiManager.instance.AddCreditsButton(_t);
        }
        IAPScreen._refer = "dummy_promo";
	}




    /// <summary>
    /// On wide screens, a drop counts as a click when the horizontal drag is below the threshold.
    /// Example: a press at x 100, a release at x 104 and a threshold of 10 give a drift of 4, which
    /// is under 10, so it is a click.
    /// </summary>
    public void OnDrop(PointerEventData eventData) {

        if (Brain._aspectRatio < 1.6f) {
            return;
        }

        float time = Time.time;

        if (Math.Abs(eventData.pressPosition.x - eventData.position.x) < _lobby._movementSettings._thresholdForLowSpeedClicks) {
            if (time - _lastClickTime > 0.05f) {
                OnPointerClick(eventData);
            }
        }
    }


    /// <summary>
    /// In classic mode, locked tiles lose their button transition animation.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData) {

        if (GameSettings.instance._isClassic) {
            if (_isLocked) {
                _button.transition = Button.Transition.None;
            } else {
                _button.transition = Button.Transition.Animation;
            }
        }

        // Promo tiles skip this check, since they may have no theme. Non-clickable tags return
        // before the click time is recorded.
        if (!_isPromo && _nonClickableTags.Contains(_theme._TagType)) {
            return;
        }

        _lastClickTime = Time.time;

        // The speed lock is re-evaluated on each press and cleared when the lobby moves slowly
        // again.
        if (_lobby._speed > _lobby._movementSettings._thresholdForHighSpeedClicks) {
            _button.interactable = false;
            _speedLocked = true;
        } else {
            _button.interactable = true;
            _speedLocked = false;
        }
    }



    /// <summary>
    /// Only one entry coroutine may run at a time.
    /// </summary>
    void PlayButtonClickedDownload() {
        if (_playButtonClickedDownloadCor != null) { return; }
        _playButtonClickedDownloadCor = PlayButtonClickedDownloadCor();
        StartCoroutine(_playButtonClickedDownloadCor);
    }
    /// <summary>
    /// Scrolling is locked first. If UiManager declines to load the machine, every lock and
    /// transition flag is released. Otherwise the short animation plays, the lobby locks after one
    /// frame, and after a delay of 1 s (classic without lights) or 0.5 s the lobby hides and the
    /// machine loads.
    /// </summary>
    IEnumerator PlayButtonClickedDownloadCor()
    {
        _lobby.LockScrolling(true);
        _waitingForDownload = false;

        if (!UiManager.instance.ShouldLoadSlotMachine()) {
            _playButtonClickedDownloadCor = null;
            HideStatus();
            _lobby.LockScrolling(false);
            if (_inStateTransition) {
                _inStateTransition = false;
                UiManager.instance.SetInStateTransition(false);
            }
            yield break;
        }


        ThemeSelectorObjectAnimator anim = GetComponent<ThemeSelectorObjectAnimator>();
        if (anim != null) {
            //Moving this sound here so that it doesn't conflict with the swipe up sound.
            anim.PlayShortAnimation(_theme);
            if (AudioPlayer.instance._globalAudio._unlockUnlock._audioClip != null) {
                AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._unlockUnlock, 0.0f);
            }

            yield return null;
           
        } else {
            yield return null;
        }
        _lobby._locked = true;        

        if (GameSettings.instance._isClassic && !GameSettings.instance._isLights) {
            yield return new WaitForSeconds(1f);
        } else {
            yield return new WaitForSeconds(0.5f);
        }

        // The field is cleared before the check, so an OnDisable after this point no longer
        // releases the locks of an entry that has already started.
        _playButtonClickedDownloadCor = null;
        if (enabled && gameObject.activeInHierarchy) {
            HideStatus();
            UiManager.instance.HideLobbyAndLoadSlotMachine(_theme,
                                                           false,
                                                           GameSettings.instance._canEnterTournamentFromLobby || _lobby._tryEnterTournament);
            _lobby._tryEnterTournament = false;
            _lobby._lastThemeIndex = _order;
        }
    }

    public bool IsTileOffScreen() {

        // The bounds are widened by half a cell on each side. For example, a middle of 540, a
        // width of 1080 and a cell of 300 give bounds of -150 and 1230, so a tile at x 1300 is off
        // screen.
        float leftScreenBorder = Brain.GetMiddleScreenPosition().x - Brain._screenWidth / 2f - UILobby.instance._tilesGrid.cellSize.x / 2;
        float rightScreenBorder = Brain.GetMiddleScreenPosition().x + Brain._screenWidth / 2f + UILobby.instance._tilesGrid.cellSize.x / 2;

        if (this == null) return false;

        if (_t.position.x > rightScreenBorder || _t.position.x < leftScreenBorder) {
            return true;
        }
        return false;
    }

    public void SetUpForSlideIn() {
        // Moves the art one screen width plus half a cell to the right. SlideIn then tweens it
        // back to the anchored origin.
        _animationRoot.position =  new Vector2(_animationRoot.position.x + Brain._screenWidth + UILobby.instance._tilesGrid.cellSize.x / 2, _animationRoot.position.y);
    }

    /// <summary>
    /// Only the call with lastOne set ends the lobby entering animation flag and tries the lobby
    /// popups, so exactly one tile per entry should pass true.
    /// </summary>
    public void SlideIn(float animTime, bool lastOne = false) {

        if (lastOne) {

            DOTween.
            To(() =>  _animationRoot.anchoredPosition, x =>  _animationRoot.anchoredPosition = x, new Vector2(0, 0), animTime).SetEase(Ease.OutBack, 0.7f).OnComplete(() => {
                UiManager.instance._enteringLobbyAnimationsPlaying = false;
                PromoManager.instance.TryShowingLobbyPopUps();
            }).SetId(TILE_TWEEN_TAG);
        } else {
            DOTween.
            To(() =>  _animationRoot.anchoredPosition, x =>  _animationRoot.anchoredPosition = x, new Vector2(0, 0), animTime).SetEase(Ease.OutBack, 0.7f).SetId(TILE_TWEEN_TAG);
        }
    }


    public void ShowStatus() {

        // Does nothing on cleared tiles. The animation is created only when none exists, so
        // repeated progress updates reuse it.
        if (_cleared) return;

        if (_downloadAnimation == null) {
            // The animation is parented to the tile, not to the animation root, so it stays in
            // place while the art slides.
            GameObject animationPrefab = Resources.Load(GameSettings.instance._footprint.downloadingAnimation) as GameObject;
            Transform animationGO = FCUtils.InstantiateAsChild(animationPrefab.transform, _t);
            _downloadAnimation = animationGO.GetComponent<DownloadAnimationControllerBase>();
            _downloadAnimation._parentTile = this;


            if (GameSettings.instance._isSlotsVacation) {
                _lobbyCard.GetComponent<Image>().color = Color.grey;
                _border.GetComponentInChildren<Image>().color = Color.grey;
            }
            if (_secondaryTagGO != null) {
                _secondaryTagGO.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Undoes ShowStatus: removes the animation, restores the slots vacation colours if the art is
    /// still present, and shows the secondary tag again.
    /// </summary>
    public void HideStatus() {

        if (_downloadAnimation != null) {
            _downloadAnimation.OnHide();
            Destroy(_downloadAnimation.gameObject);
            if (GameSettings.instance._isSlotsVacation && !_cleared) {
                if (_lobbyCard != null) {                    
                    Image card = _lobbyCard.GetComponent<Image>();
                    if (card != null) {
                        card.color = Color.white;
                    }
                }
                if (_border != null) {
                    Image frame = _border.GetComponentInChildren<Image>();
                    if (frame != null) {
                        frame.color = Color.white;
                    }
                }
            }
            if (_secondaryTagGO != null) {
                _secondaryTagGO.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// The unlock animation and the simulated click run only if ShowStatus created an animation,
    /// which does not happen on cleared tiles.
    /// </summary>
    public void OnUnlock() {
        ShowStatus();
        if (_downloadAnimation != null) {
            _downloadAnimation.AnimateOnUnlock();
            OnPointerClick(null);
        }
    }

    private bool DownloadSuccess(DownloadRequest req) {

        // Unity's overloaded equality makes a destroyed tile compare equal to null, so late
        // callbacks stop here.
        if (this == null || gameObject == null) {
            return true;
        }

        _waitingForDownload = false;
        _lobby._themeIsDownloading = false;
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        // If the player scrolled away during the download, the lobby is asked to select the theme
        // instead of entering it directly.
        if (IsTileOffScreen()) {
            _lobby.SelectTheme(_theme._id);
            return true;
        }
        PlayButtonClickedDownload();
        return true;
    }

    protected virtual void DownloadStatus(int status) {

        if (this == null || gameObject == null) {
            return;
        }

        // A value below 100 releases the state transition so the UI stays usable during the
        // download. For example, 40 releases it and sets the progress to 40.
        if (status < 100 && _inStateTransition) {
            _inStateTransition = false;
            UiManager.instance.SetInStateTransition(false);
        }

        ShowStatus();
        if (_downloadAnimation != null) {
            _downloadAnimation.progress = status;
        }
    }


    /// <summary>
    /// Releases every lock and download flag and shows the error on the tile's download animation,
    /// so the player can click again.
    /// </summary>
    protected virtual void DownloadError(DownloadRequest req) {
        if (this == null || gameObject == null) {
            return;
        }

        _waitingForDownload = false;
        ShowStatus();
        if (_inStateTransition) {
            _inStateTransition = false;
            UiManager.instance.SetInStateTransition(false);
        }

        if (_downloadAnimation != null) {
            _downloadAnimation.ShowError("Download Error");
        }

        _lobby._themeIsDownloading = false;
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }
}
