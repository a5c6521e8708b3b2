/// <summary>
/// Code attached to the Lobby. Handles all the swipe logic and instantiating theme tiles.
/// </summary>
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// MonoBehaviour singleton that lays out one tile per configured theme inside a scrolling grid.
/// Which tiles load their art, and when, depends on the device memory tier. It moves the grid so a
/// chosen theme sits at screen middle and can enter that theme once the lobby is unlocked. It also
/// cycles a shared card-animation index and supports an infinite mode where tiles are repositioned
/// by hand instead of by the grid layout.
/// </summary>
public class UILobby : MonoBehaviour
{
	public static UILobby instance;

	/// <summary>
	/// Indices into the four-element array filled by RectTransform.GetWorldCorners, which Unity
	/// fills in this clockwise order starting at bottom-left; JumpToTheme uses the top corners.
	/// </summary>
	public const int		BOTTOM_LEFT_CORNER	= 0;
	public const int		TOP_LEFT_CORNER		= 1;
	public const int		TOP_RIGHT_CORNER	= 2;
	public const int		BOTTOM_RIGHT_CORNER	= 3;

	/// <summary>
	/// Thresholds compared against SystemInfo.systemMemorySize, which Unity reports in megabytes:
	/// 800 or more gives Maximum, 400 to 799 gives Medium, below 400 gives Minimum (600 MB lands in
	/// Medium).
	/// </summary>
	private const int		MIN_SPEC_MEM_MAX	= 400;
	private const int		MED_SPEC_MEM_MAX	= 800;
	/// <summary>
	/// Number of tile cells (plus the extra cell) covered by the secondary loading trigger on
	/// Medium-tier devices.
	/// </summary>
	private const int		MED_SPEC_TILE_LIMIT	= 15;

	public Image			_backgroundImage;
	public ScrollRect		_scrollRect;
	public GridLayoutGroup	_tilesGrid;

	public bool				_useCustomTilesPositions;
	public Transform[]		_customTilesPositions;
	public bool				_instantShow = true;

	public UITileNew		_tilePrefab;

	public TileLoadingTrigger	_loadingTrigger;
	public TileLoadingTrigger	_secondaryLoadingTrigger;

	public GameObject		_tagsProviderPrefab;

	[Header("_Config")]
	public LobbyMovementSettings	_movementSettings;

	[HideInInspector]
	public RectTransform	_scrollRectTransform;
	[HideInInspector]
	public Vector2			_scrollRectShownPos;
	[HideInInspector]
	public bool				_loaded = false;
	[HideInInspector]
	public bool				_locked = false;
	[HideInInspector]
	public bool				_themeIsDownloading = false;

	[HideInInspector]
	public bool				_startPlayingAfterJump = false;

	public int				_currentCenteredTheme;

	private SlotMachineLobbyConfig[]	_themes;

	[HideInInspector]
	public UITileNew		_promoTile;

	public float			_speed;
	public int				_tilesLoaded;
	[HideInInspector]
	public int				_initialTilesInLoadingTrigger;
	[HideInInspector]
	public float			_extraTimeToLoadTilesStart;

	/// <summary>
	/// Index of the theme to return to on a non-first Build; -1 means none, which also makes
	/// InfiniteLobbyIntroAnimation skip its slide.
	/// </summary>
	[HideInInspector]
	public int				_lastThemeIndex = -1;
	[HideInInspector]
	public Dictionary<string, ThemeTagData>	_themeTagOverrides;

	private bool			_firstBuild;

	private int				_slideStartIndex;
	private int				_totalTilesToSlide;

	[HideInInspector]
	public bool				_instantiatingTiles = false;

	private string			_nextThemeToPlay;

	public Coroutine		_tileSlideCor;

	private bool			_addedPromoClosedCallback = false;

	public LobbyConfig		_config { get; private set; }

	private Coroutine		_waitForSecondaryBuildCor = null;
	private Coroutine		_instantiatingTilesCor;

	public int				_currentAnimationRotationIndex = 0;
	private DateTime		_timeCurrentAnimationRotationStarted;
	private float			_totalAnimTime = 0;

	public List<UITileNew>	_currentlyAnimatingTiles;
	public BoxCollider2D	_animateLobbyCardTrigger;

	[HideInInspector]
	public int    			_cardsPerAnimationRotation;

	public List<UITileNew>	_tiles { get; private set; }

	public event System.Action OnSiblingOrderChanged;
	public event System.Action<int> OnAnimationIndexChanged;

	/// <summary>
	/// Tile to enter once SetLockStatus(false) runs; set by JumpToTheme when startPlaying is true.
	/// </summary>
	private UITileNew		_enterOnUnlock;

	[HideInInspector]
	public bool				_tryEnterTournament = false;

	public MemoryTier		_deviceMemoryTier;

	private GameObject		_gameSpecificObject;

	private List<GameObject>	_placeholders = new List<GameObject>();

	private void Awake()
	{
		// Tag provider from the lobby config wins over the prefab field; the chosen one is
		// instantiated as a child of this object.
		_config = GameSettings.instance._lobby;

		var t = _config._tagsProvider != null ? _config._tagsProvider : _tagsProviderPrefab;
		if (t != null)
		{
			FCUtils.InstantiateAsChild(t.transform, transform);
		}
		else
		{
			FC.Debug.LogError("Tag is null");
		}

		_scrollRectTransform = _scrollRect.gameObject.GetComponent<RectTransform>();

		// A custom cell size is applied first, so the aspect-specific custom scale below
		// multiplies it: 300x400 with scale (0.9, 0.9) becomes 270x360.
		if (_config._useCustomCellSize)
		{
			_tilesGrid.cellSize = _config._customCellSize;
		}

		// An aspect ratio of 1.6 or more takes the phone settings (position, height, scale,
		// movement settings, animation trigger, cards per rotation); anything lower takes the
		// tablet ones.
		if (Brain._aspectRatio >= 1.6f)
		{
			if (_config._useYPos)
			{
				_scrollRectTransform.localPosition = new Vector2(_scrollRectTransform.localPosition.x, _config._yPos);
				_scrollRectShownPos = _scrollRectTransform.localPosition;
			}
			if (_config._useHeight)
			{
				_scrollRectTransform.sizeDelta = new Vector2(_scrollRectTransform.sizeDelta.x, _config._height);
			}

			if (_config._useCustomScale)
			{
				_tilesGrid.cellSize = new Vector2(_tilesGrid.cellSize.x * _config._customScale.x, _tilesGrid.cellSize.y * _config._customScale.y);
			}

			_movementSettings = _config._lobbyMovementSettingsPhone;

			if (!_config._disableCardsAnimationRotations)
			{
				_animateLobbyCardTrigger.offset = _config._animationTriggerPhonePosition;
				_animateLobbyCardTrigger.size = new Vector2(_config._animationTriggerPhoneWidth, _animateLobbyCardTrigger.size.y);

				_cardsPerAnimationRotation = _config._cardsPerAnimationRotation;
			}

		}
		else
		{
			if (_config._useTabletYPos)
			{
				_scrollRectTransform.localPosition = new Vector2(_scrollRectTransform.localPosition.x, _config._tabletYPos);
				_scrollRectShownPos = _scrollRectTransform.localPosition;
			}
			if (_config._useTabletHeight)
			{
				_scrollRectTransform.sizeDelta = new Vector2(_scrollRectTransform.sizeDelta.x, _config._tabletHeight);
			}

			if (_config._useCustomScaleTablet)
			{
				_tilesGrid.cellSize = new Vector2(_tilesGrid.cellSize.x * _config._customScaleTablet.x, _tilesGrid.cellSize.y * _config._customScaleTablet.y);
			}

			_movementSettings = _config._lobbyMovementSettingsTablet;

			if (!_config._disableCardsAnimationRotations)
			{
				_animateLobbyCardTrigger.offset = _config._animationTriggerTabletPosition;
				_animateLobbyCardTrigger.size = new Vector2(_config._animationTriggerTabletWidth, _animateLobbyCardTrigger.size.y);

				_cardsPerAnimationRotation = _config._cardsPerAnimationTabletRotation;
			}
		}

		// With rotations disabled, the trigger is switched off and _cardsPerAnimationRotation
		// keeps its default.
		if (_config._disableCardsAnimationRotations)
		{
			_animateLobbyCardTrigger.gameObject.SetActive(false);
		}

		if (_config._useCustomPadding)
			_tilesGrid.padding = _config._customPadding;

		instance = this;

		_tilesGrid.constraintCount = _config._itemsPerColumn;

		// Phone ratios always use _spacing; tablets use _spacingTablet only when the
		// custom-spacing flag is set.
		if (Brain._aspectRatio >= 1.6f)
		{
			_tilesGrid.spacing = _config._spacing;
		} else if (_config._useCustomSpacingTablet)
		{
			_tilesGrid.spacing = _config._spacingTablet;
		} else
		{
			_tilesGrid.spacing = _config._spacing;
		}

		if (SystemInfo.systemMemorySize >= MED_SPEC_MEM_MAX) {
			
			_deviceMemoryTier = MemoryTier.Maximum;

		} else if (SystemInfo.systemMemorySize >= MIN_SPEC_MEM_MAX) {
			
			_deviceMemoryTier = MemoryTier.Medium;

		} else {
	
			_deviceMemoryTier = MemoryTier.Minimum;

		}

		// The memory tier must be set before this call, because it sizes the loading triggers by
		// tier.
		SetUpInitialThemeData();
		SetUpThemeTagOverrides();
		CreateGameSpecificObject();

		// Marks the next Build as the first one, so Build centers on the last machine played or
		// the highest playable machine rather than on _lastThemeIndex.
		_firstBuild = true;

	}

	private void Start()
	{
		// Tags are refreshed both when tuning data arrives and whenever DataPersister reports
		// loaded data.
		TuningDataManager.instance.AddOnGotTuningDataCallback(OnDataLoaded); // When the tuning data is loaded, reset the tags
		// and when a save replaces the player's data (a cloud save may unlock more)
		DataPersister.instance.AddOnDataLoadedCallback(delegate { ResetTags(); });
	}

	/// <summary>
	/// Creates one tile per entry in GameSettings._themes, in the same order, so tile index i
	/// matches theme index i until a promo tile is inserted. The loading triggers are then sized
	/// for the memory tier.
	/// </summary>
	public void SetUpInitialThemeData()
	{
		GameSettings gameSettings = GameSettings.instance;

		_tiles = new List<UITileNew>();
		_themes = gameSettings._themes;

		int arrayCount = _themes.Length;
		for (int i = 0; i < arrayCount; i++)
		{

			UITileNew	tile = Instantiate(_tilePrefab);

			var parent		= _tilesGrid.transform;

			// With custom positions, tile i goes under _customTilesPositions[i]; if there are
			// fewer positions than themes, the error is logged and the tile stays under the grid.
			if (_useCustomTilesPositions)
			{
				if (i < _customTilesPositions.Length)
				{
					parent		= _customTilesPositions[i];
				} else
				{
					FC.Debug.LogError("Not enough tiles positions. Setup it in lobby prefab.");
				}
			}

			tile._t.SetParent(parent, false);

			_tiles.Add(tile);

			SlotMachineLobbyConfig	theme			= _themes[i];
			ThemeSpecificSettings	themeSetting	= gameSettings.GetThemeSettings(theme._id);
			LobbyCardSettings		cardSetting		= gameSettings.GetLobbyCardSettings(theme._id);

			tile.SetTileInitial(theme, themeSetting, cardSetting, i);

			// Tall cards get an empty RectTransform sibling in the grid, which takes up one more
			// layout cell next to the card.
			if (cardSetting != null && cardSetting._style == ThemeSelectorCardViewSwitcher.Style.Tall) {
				GameObject placeholder = new GameObject ("card-placeholder", typeof(RectTransform));
				placeholder.transform.SetParent (_tilesGrid.transform, false);
				_placeholders.Add(placeholder);
			}
		}

		// One extra cell is counted unless the game is classic or vacation, matching the promo
		// tile that Build may insert.
		int extraTiles = (gameSettings._isClassic || gameSettings._isSlotsVacation) ? 0 : 1;

		if (_deviceMemoryTier == MemoryTier.Maximum) {

			 // Width is cell step times twice the tile count: cell 300, spacing 20, 20 themes plus
			 // 1 gives 320 * 42 = 13440, enough to cover every tile.
			 _secondaryLoadingTrigger.SetWidth((_tilesGrid.cellSize.x + _tilesGrid.spacing.x) * ((arrayCount + extraTiles) * 2f));
			_secondaryLoadingTrigger._onlyLoadTiles = true;
			_loadingTrigger._onlyLoadTiles = true;

			FC.Debug.Log("UILobby: High spec device in use, memory = " + SystemInfo.systemMemorySize + ", loading all tiles");

		} else if (_deviceMemoryTier == MemoryTier.Medium) {

			// Covers 15 + extra cells: with a 320 step and one extra that is 320 * 16 = 5120.
			_secondaryLoadingTrigger.SetWidth((_tilesGrid.cellSize.x + _tilesGrid.spacing.x) * (MED_SPEC_TILE_LIMIT + extraTiles));
			_secondaryLoadingTrigger._onlyLoadTiles = false;
			_loadingTrigger._onlyLoadTiles = true;
			
			FC.Debug.Log("UILobby: Medium spec device in use, memory = " + SystemInfo.systemMemorySize + ", loading " + MED_SPEC_TILE_LIMIT + " tiles");

		} else {

			// Minimum tier leaves both triggers with their prefab width and flags, so only the
			// primary trigger loads tiles.
			FC.Debug.Log("UILobby: Low spec device in use, memory = " + SystemInfo.systemMemorySize + ", loading only visible tiles");

		}

		if (gameSettings._useInfiniteLobby)
		{
			// The infinite lobby lets content scroll without bounds, and the size fitter is turned
			// off so the content rect is no longer resized to its children.
			_scrollRect.movementType = ScrollRect.MovementType.Unrestricted;
			(_tilesGrid.GetComponent<ContentSizeFitter>()).enabled = false;
		}
	}

	/// <summary>
	/// Builds the per-theme tag map; when a theme appears more than once, only its first override
	/// is kept. With an empty override array the existing map is left as it was.
	/// </summary>
	public void SetUpThemeTagOverrides()
	{
		if (GameSettings.instance._tagOverrides.Length != 0)
		{
			ThemeTagOverride[] overrides = GameSettings.instance._tagOverrides;

			_themeTagOverrides = new Dictionary<string, ThemeTagData>();

			for (int i = 0; i < overrides.Length; i++)
			{
				if (!_themeTagOverrides.ContainsKey(overrides[i]._theme))
				{
					_themeTagOverrides.Add(overrides[i]._theme, new ThemeTagData((int)overrides[i]._primaryTag, (int)overrides[i]._secondaryTag));
				}
			}
		}
	}

	public void ForceChangeMemoryTier(MemoryTier newTier)
	{		
		StartCoroutine(ForceChangeMemoryTierCor(newTier));
	}

	/// <summary>
	/// Stores the new tier on the persisted log, then waits for a full rebuild. Maximum and Medium
	/// call SecondaryBuild at once instead of waiting for a promo window to close, and
	/// SecondaryBuild also unhooks the callback that Build registered.
	/// </summary>
	IEnumerator ForceChangeMemoryTierCor(MemoryTier newTier)
	{
		// Update the memory tier
		_deviceMemoryTier = newTier;
		DataPersister.instance._log.mt = newTier;

		// Rebuild the lobby
		yield return StartCoroutine(RebuildLobby());

		// If we're going to a tier that will build the tiles instantly, instantly build them
		if (newTier == MemoryTier.Maximum || newTier == MemoryTier.Medium)
		{
			SecondaryBuild(null);
		}
	}

	public void OnDataLoaded(TuningData data)
	{
		ResetTags();
	}

	/// <summary>
	/// Picks which theme to center, in priority order: a pending SetNextThemeToPlay theme (entered
	/// once unlocked), then on first build the last played or highest playable machine, then
	/// _lastThemeIndex. It then prepares infinite mode, the background, the promo tile, and either
	/// waits for the secondary build or starts the animation rotation.
	/// </summary>
	public void Build()
	{
		int themeToJumpTo = -1;

		if (!string.IsNullOrEmpty(_nextThemeToPlay))
		{
			themeToJumpTo = SelectTheme(_nextThemeToPlay, true, 0, false, false);
			_nextThemeToPlay = string.Empty;
		} else if (_firstBuild)
		{
			themeToJumpTo = SelectTheme(HelperMethods.GetLastMachineOrHighestPlayable(), false, 0, false, true);
		} else if (_lastThemeIndex >= 0)
		{
			if (GameSettings.instance._useInfiniteLobby)
			{
				// In infinite mode the jump lands one tile before the target, wrapping from 0 to
				// the last tile (with 10 tiles, index 0 gives 9). The loading trigger is shifted
				// one cell right; InfiniteLobbyIntroAnimation later slides both back by one step.
				int indexToUse = _lastThemeIndex - 1;
				if (indexToUse < 0)
				{
					indexToUse = _tiles.Count - 1;
				}

				JumpToTheme(indexToUse);
				_loadingTrigger.transform.localPosition = new Vector3(_loadingTrigger.transform.localPosition.x + _tilesGrid.cellSize.x, 0f, 0f);
			} else
			{
				JumpToTheme(_lastThemeIndex);
			}

			themeToJumpTo = _lastThemeIndex;
		}

		if (GameSettings.instance._useInfiniteLobby)
		{
			// The layout group is disabled here so tiles keep positions set by hand, such as those
			// set in MoveFirstOrLastSiblingToOtherEnd.
			_tilesGrid.enabled = false;
			_loadingTrigger._triggerInfiniteScroll = true;

			if (themeToJumpTo >= 0 && _firstBuild)
			{
				if (_tiles[themeToJumpTo]._theme._DlLobby)
				{
					DownloadManager.instance.DownloadLobbyCard(_tiles[themeToJumpTo]._theme._id, DownloadRequestSource.Dummy, null, 0);
				}

				// Requests lobby card downloads for the centered tile and both neighbours,
				// wrapping at each end; with 10 tiles, index 9 has neighbours 0 and 8.
				int nextIndex = (themeToJumpTo + 1) % _tiles.Count;
				int prevIndex = (themeToJumpTo - 1) >= 0 ? (themeToJumpTo - 1) : _tiles.Count - 1;

				if (_tiles[nextIndex]._theme._DlLobby)
				{
					DownloadManager.instance.DownloadLobbyCard(_tiles[nextIndex]._theme._id, DownloadRequestSource.Dummy, null, 0);
				}

				if (_tiles[prevIndex]._theme._DlLobby)
				{
					DownloadManager.instance.DownloadLobbyCard(_tiles[prevIndex]._theme._id, DownloadRequestSource.Dummy, null, 0);
				}
			}
		}

		_backgroundImage.sprite = Resources.Load<Sprite>("lobby_background");
		_loadingTrigger.gameObject.SetActive(true);

		if(!GameSettings.instance._isClassic && ! GameSettings.instance._isSlotsVacation && GameSettings.instance._lobby._hasPromo)
			CreatePromoTile(0, "promos2");

		_loaded = true;
		_locked = false;

		// Medium and Maximum tiers start the secondary trigger only after a promo window closes.
		// Minimum tier never activates it here and starts the animation rotation right away.
		if (_deviceMemoryTier == MemoryTier.Medium || _deviceMemoryTier == MemoryTier.Maximum)
		{
			PromoManager.instance._onPromoWindowClosed += SecondaryBuild;
			_addedPromoClosedCallback = true;
		}
		else
		{
			if (!_config._disableCardsAnimationRotations)
				SetUpAnimationRotation();
		}
	}

	/// <summary>
	/// Waits for the lobby grid to be in place and the game to be fully loaded, then does the secondary build.
	/// </summary>
	private IEnumerator CheckReadyForSecondaryBuild()
	{
		// The y comparison is exact, so the loop runs until the scroll rect sits precisely at its
		// stored shown position and Brain reports it is fully loaded.
		while (_scrollRectTransform.localPosition.y != _scrollRectShownPos.y ||
			!Brain.FullyLoaded) // Wait until the chest has popped up before we do the secondary build
		{
			yield return null;
		}

		SecondaryBuild(null);

		// Clearing the handle tells RebuildLobby there is no waiting coroutine left to stop.
		_waitForSecondaryBuildCor = null;
	}

	/// <summary>
	/// The parameter is unused; the signature matches the promo window closed callback. The flag
	/// guard keeps the unsubscribe to a single time.
	/// </summary>
	private void SecondaryBuild(Promo promo)
	{

		if (_addedPromoClosedCallback)
		{
			PromoManager.instance._onPromoWindowClosed -= SecondaryBuild;
			_addedPromoClosedCallback = false;
		}

		// Activating this trigger makes Update start InstantiateTileQueue on its next frame.
		_secondaryLoadingTrigger.gameObject.SetActive(true);

		if (!_config._disableCardsAnimationRotations)
			SetUpAnimationRotation();
	}

	public void UpdateLobbyData()
	{
		SlotMachineLobbyConfig[]	themes = GameSettings.instance._themes;

		// Theme configs are compared by reference, index by index. Any change of order, identity
		// or count forces a full rebuild. Otherwise only the tag overrides and per-tile settings
		// are refreshed.
		if (themes.Length == _themes.Length)
		{
			for (int i = 0, c = themes.Length; i < c; ++i)
			{
				if (themes[i] != _themes[i])
				{
					StartCoroutine(RebuildLobby());
					return;
				}
			}

			SetUpThemeTagOverrides();
			ResetTags(true);
		} else
		{
			StartCoroutine(RebuildLobby());
		}
	}

	/// <summary>
	/// Tears down everything in flight (slide coroutine, promo callback, waiting coroutine, tile
	/// queue), destroys the tiles, and then repeats the Awake-time setup and Build.
	/// </summary>
	private IEnumerator RebuildLobby()
	{
		FC.Debug.Log("rebuilding lobby");

		if (_tileSlideCor != null)
		{
			StopCoroutine(_tileSlideCor);
			_tileSlideCor = null;
		}

		if (_addedPromoClosedCallback)
		{
			PromoManager.instance._onPromoWindowClosed -= SecondaryBuild;
			_addedPromoClosedCallback = false;
		}

		if (_waitForSecondaryBuildCor != null)
		{
			StopCoroutine(_waitForSecondaryBuildCor);
			_waitForSecondaryBuildCor = null;
		}

		if (_instantiatingTiles)
		{
			if (_instantiatingTilesCor != null)
				StopCoroutine(_instantiatingTilesCor);

			_instantiatingTiles = false;
			_instantiatingTilesCor = null;
		}

		_loadingTrigger._active = true;
		_loadingTrigger.gameObject.SetActive(false);
		_secondaryLoadingTrigger.gameObject.SetActive(false);
		DestroyCurrentTiles();
		_tilesLoaded = 0;

		// Destroy takes effect at the end of the frame, so two frames are waited before new tiles
		// are made and asset bundles are awaited.
		yield return null;
		yield return null;

		yield return StartCoroutine(DownloadManager.WaitForAssetBundleUnloaded());
		
		if (GameSettings.instance._useInfiniteLobby)
		{
			// The grid layout is re-enabled so new tiles are placed by the layout; Build disables
			// it again in infinite mode.
			_tilesGrid.enabled = true;
			_loadingTrigger._triggerInfiniteScroll = false;
		}
			
		SetUpInitialThemeData();
		SetUpThemeTagOverrides();
		_firstBuild = true;
		// Layout is forced before listeners hear about the new sibling order, so they read
		// laid-out positions.
		Canvas.ForceUpdateCanvases();

		OnSiblingOrderChanged();

		Build();
	}

	/// <summary>
	/// Only one promo tile can exist; later calls return while _promoTile is set. It is inserted at
	/// the same index in both the hierarchy and _tiles, which shifts the list index of every later
	/// tile by one.
	/// </summary>
	public void CreatePromoTile(int index, string name = "promos")
	{
		if (_promoTile != null)
		{
			return;
		}

		_promoTile = Instantiate(_tilePrefab);
		_promoTile.transform.SetParent(_tilesGrid.transform, false);
		_promoTile.transform.SetSiblingIndex(index);

		_promoTile.SetPromoTileArt(name, index);

		_tiles.Insert(index, _promoTile);
		Canvas.ForceUpdateCanvases();

		if (OnSiblingOrderChanged != null)
		{
			OnSiblingOrderChanged();
		}
	}

	public void CreatePromoTile(int index, GameObject promo)
	{
		// If a promo tile already exists, this call returns early and the art is replaced on the
		// existing tile.
		CreatePromoTile(index, "promos2");
		_promoTile.ReplacePromoTileArt(promo);
	}

	private void DestroyCurrentTiles()
	{
		int count = _tiles.Count;
		for (int i = 0; i < count; i++)
		{
			Destroy(_tiles[i].gameObject);
		}
		_tiles.Clear();

		for (int i = 0; i < _placeholders.Count; i++)
		{
			Destroy(_placeholders[i]);
		}
		_placeholders.Clear();
	}

	/// <summary>
	/// Loads tile art outward from the centered tile, alternating right then left: with center 5
	/// and 10 tiles the order is 5, 5, 6, 4, 7, 3 and so on. The loop ends once both indices have
	/// run past the ends. A right-hand tile waits 1 s only when SetThemeTileArt returns true; a
	/// queued left-hand tile always waits 1 s.
	/// </summary>
	private IEnumerator InstantiateTileQueue()
	{
		_instantiatingTiles = true;

		int tile = 0;

		bool atEnd = false;
		bool atStart = false;

		while (!atEnd || !atStart)
		{
			int nextTile = _currentCenteredTheme + tile;
			if (nextTile < _tiles.Count)
			{
				if (_tiles[nextTile]._addToQueue)
				{
					if (_tiles[nextTile].SetThemeTileArt())
					{
						yield return new WaitForSeconds(1f);
					}
				}
			} else
			{
				atEnd = true;
			}

			int prevTile = _currentCenteredTheme - tile;
			if (prevTile >= 0)
			{
				if (_tiles[prevTile]._addToQueue)
				{
					_tiles[prevTile].SetThemeTileArt();
					yield return new WaitForSeconds(1f);
				}
			} else
			{
				atStart = true;
			}

			tile++;
		}

		// Once every theme tile counts as loaded on a Maximum-memory device, the secondary trigger
		// is turned off, so Update stops restarting this queue.
		if (_tilesLoaded == _themes.Length)
		{
			if ( SystemInfo.systemMemorySize >= MED_SPEC_MEM_MAX ) 
			{
				_secondaryLoadingTrigger.gameObject.SetActive(false);
			}
		}
			
		_instantiatingTiles = false;
	}

	private void Update()
	{
		_speed = Math.Abs(_scrollRect.velocity.magnitude);

		// Below the threshold speed a separate deceleration rate is used, so slow drags settle
		// differently from flings.
		if (_speed < _movementSettings._thresholdSpeedForDecelerationRateChange)
		{
			_scrollRect.decelerationRate = _movementSettings._decelerationRateWhenMovingSlow;
		} else
		{
			_scrollRect.decelerationRate = _movementSettings._normalDecelerationRate;
		}

		// Restarts the queue each time it finishes while the secondary trigger stays active in the
		// hierarchy.
		if (!_instantiatingTiles && _secondaryLoadingTrigger.gameObject.activeInHierarchy)
		{
			_instantiatingTilesCor = StartCoroutine(InstantiateTileQueue());
		}

		if (_timeCurrentAnimationRotationStarted.IsSet())
		{
			// Advances when no tile is animating or when the full animation time has passed. With
			// 3 cards per rotation, index 2 wraps to 0. Listeners are told the new index and the
			// timer restarts.
			if (_currentlyAnimatingTiles.Count == 0 ||
				DateTime.Now > _timeCurrentAnimationRotationStarted.AddSeconds(_totalAnimTime))
			{
				_currentAnimationRotationIndex = (_currentAnimationRotationIndex + 1) % _cardsPerAnimationRotation;

				if (OnAnimationIndexChanged != null)
				{
					OnAnimationIndexChanged(_currentAnimationRotationIndex);
				}

				_timeCurrentAnimationRotationStarted = DateTime.Now;
			}
		}
	}

	/// <summary>
	/// Starts the rotation timer with total time = card time * loop count (2 s * 3 loops = 6 s).
	/// The index starts from the centered tile's rotator, or 0 when there is none. In infinite mode
	/// the centered tile is looked up by child order, because siblings get reordered.
	/// </summary>
	private void SetUpAnimationRotation()
	{
		_timeCurrentAnimationRotationStarted = DateTime.Now;
		_totalAnimTime = GameSettings.instance._lobby._cardAnimationTime * GameSettings.instance._lobby._cardAnimationLoopNumber;

		UITileNew currentTile = null;
		if (GameSettings.instance._useInfiniteLobby)
		{
			UITileNew[] spawnedTiles = _tilesGrid.GetComponentsInChildren<UITileNew>();

			if (spawnedTiles != null && spawnedTiles.Length > _currentCenteredTheme)
			{
				currentTile = spawnedTiles[_currentCenteredTheme];
			}

		} else
		{
			if (_currentCenteredTheme < _tiles.Count)
			{
				currentTile = _tiles[_currentCenteredTheme];
			}
		}

		if (currentTile != null && currentTile._rotator != null)
		{
			_currentAnimationRotationIndex = currentTile._rotator._index;
		} else
		{
			_currentAnimationRotationIndex = 0;
		}

		_currentlyAnimatingTiles = new List<UITileNew>();

		if (OnAnimationIndexChanged != null)
		{
			OnAnimationIndexChanged(_currentAnimationRotationIndex);
		}
	}

	/// <summary>
	/// Only the infinite lobby waits. It is ready once at least the expected initial tiles are
	/// loaded, or 3.5 s after _extraTimeToLoadTilesStart (start 10.0, now 13.6 gives true). Other
	/// lobbies are always ready.
	/// </summary>
	public bool CheckForInitialTilesLoaded()
	{
		if (GameSettings.instance._useInfiniteLobby)
		{
			if (_initialTilesInLoadingTrigger > 0 && _tilesLoaded >= _initialTilesInLoadingTrigger)
			{
				return true;
			}

			// 3.5 seconds of extra time, if all the tiles didn't load in that time, continue with what we have
			if (Time.time - _extraTimeToLoadTilesStart > 3.5f)
			{
				return true;
			}

			return false;
		}

		return true;
	}

	/// <summary>
	/// Walks right from the centered tile until a tile is off screen or the list ends, then left
	/// the same way, preparing each visible tile. This records the first visible index and the
	/// visible count. Example: center 4 with tiles 3 to 6 on screen gives start 3, end 6, total 4.
	/// </summary>
	public void GetVisibleTilesForSlideIn()
	{
		bool onEnd = false;
		bool onStart = false;

		int endIndex = 0;

		int tile = 0;

		int tileCount = _tiles.Count;

		while (!onEnd)
		{
			int nextTile = _currentCenteredTheme + tile;
			if (nextTile < tileCount)
			{
				if (_tiles[nextTile].IsTileOffScreen())
				{
					onEnd = true;
					endIndex = nextTile - 1;
				} else
				{
					_tiles[nextTile].SetUpForSlideIn();
				}
			} else
			{
				onEnd = true;
				endIndex = nextTile - 1;
			}

			tile++;
		}

		tile = 0;
		while (!onStart)
		{
			int prevTile = _currentCenteredTheme - tile;
			if (prevTile >= 0)
			{
				if (_tiles[prevTile].IsTileOffScreen())
				{
					onStart = true;
					_slideStartIndex = prevTile + 1;
				} else
				{
					_tiles[prevTile].SetUpForSlideIn();
				}
			} else
			{
				onStart = true;
				_slideStartIndex = prevTile + 1;
			}

			tile += 1;
		}

		_totalTilesToSlide = (endIndex + 1) - _slideStartIndex;
	}

	/// <summary>
	/// Slides visible tiles in one at a time, 0.3 s apart (0.1 s for vacation), so 4 tiles take 1.2
	/// s. Only the last tile gets the true flag.
	/// </summary>
	public IEnumerator SlideInVisibleTiles()
	{
		float	animTime = 0.3f;

		if (GameSettings.instance._isSlotsVacation) {
			animTime = 0.1f;
		}

		int i = 0;
		while (i < _totalTilesToSlide)
		{
			if (i == _totalTilesToSlide - 1)
			{
				_tiles[_slideStartIndex + i].SlideIn(animTime, true);
			} else
			{
				_tiles[_slideStartIndex + i].SlideIn(animTime);
			}

			yield return new WaitForSeconds(animTime);

			++i;
		}

		_tileSlideCor = null;
	}

	public void SetNextThemeToPlay(string nextTheme)
	{
		_nextThemeToPlay = nextTheme;
	}

	/// <summary>
	/// Selects a theme via a game config name
	/// </summary>
	/// <param name="theme">The theme's game config name</param>
	/// <param name="startPlaying">If true, starts playing on theme.</param>
	/// <param name="time">How much time the jump should take</param>
	public int SelectTheme(string theme, bool startPlaying = false, float time = 0f, bool fromPromo = false, bool fromBuild = false)
	{
		int themeCount = _tiles.Count;

		for (int i = 0; i < themeCount; i++)
		{
			if (_tiles[i]._isPromo)
				continue;

			if (_tiles[i]._theme._id == theme)
			{
				_startPlayingAfterJump = startPlaying;
				_tryEnterTournament = fromPromo;

				if (GameSettings.instance._useInfiniteLobby && fromBuild)
				{
					int indexToUse = i - 1;
					if (indexToUse < 0)
					{
						indexToUse = _tiles.Count - 1;
					}
					JumpToTheme(indexToUse, startPlaying);
				} else
				{
					JumpToTheme(i, startPlaying, time);
					FC.Debug.Log(string.Format("*********** UILobby: SelectTheme: theme({0}) startPlaying({1})", theme, startPlaying));
				}
				return i;
			}
		}

		FC.Debug.Log(string.Format("*********** UILobby: SelectTheme: Couldn't find theme({0}), not doing anything.", theme));
		return -1;
	}

	private void JumpToTheme(int index, bool startPlaying = false, float time = 0f)
	{
		// The grid moves by the gap between screen middle and the tile's x, which puts the tile at
		// the middle.
		float mid = Brain.GetMiddleScreenPosition().x;
		float tileDif = mid - _tiles[index]._t.position.x;

		if (!GameSettings.instance._useInfiniteLobby)
		{
			// Makes sure that big cards and small cards don't go too far off-screen when swiping on new lobby.
			Vector3[]	gridCorners = new Vector3[4];
			Vector3[]	scrollRectCorners = new Vector3[4];

			_tilesGrid.gameObject.GetComponent<RectTransform>().GetWorldCorners(gridCorners);
			_scrollRect.gameObject.GetComponent<RectTransform>().GetWorldCorners(scrollRectCorners);

			// A positive shift moves the grid right, so the left edges are compared; a negative
			// shift compares the right edges. If the shift exceeds the gap between the scroll
			// rect's and grid's edges, it is capped at that gap. Example: shift 500, scroll left
			// 0, grid left -200 gives a 200 move.
			int i = tileDif > 0f ? TOP_LEFT_CORNER : TOP_RIGHT_CORNER;

			float maxTileDifAmount = scrollRectCorners [i].x - gridCorners [i].x;

			if (Math.Abs(tileDif) > Math.Abs(maxTileDifAmount)) {
				tileDif = maxTileDifAmount;
			}
		}

		float newX = _tilesGrid.transform.position.x + tileDif;

		// An instant jump only records the tile to enter, leaving entry to a later
		// SetLockStatus(false). A timed jump tweens with OutCubic and unlocks when the tween
		// completes, which enters the tile.
		if (time == 0f)
		{
			_tilesGrid.transform.position = new Vector3(newX, _tilesGrid.transform.position.y);

			if (startPlaying)
			{
				_enterOnUnlock	= _tiles[index];
			}
		} else
		{
			_tilesGrid.transform.DOMoveX(newX, time).SetEase(Ease.OutCubic).OnComplete(() =>
			{
				if (startPlaying)
				{
					// Start playing on jump end
					_enterOnUnlock	= _tiles[index];
					SetLockStatus(false);
				}
				Canvas.ForceUpdateCanvases();
			});
		}
	}

	/// <summary>
	/// Does nothing while this object is inactive or before tiles exist. forceResetData reloads
	/// each tile's theme settings before its lock state, mastery stars and tag are refreshed.
	/// </summary>
	public void ResetTags(bool forceResetData = false)
	{
		if (!gameObject.activeSelf)
		{
			return;
		}

		if (_tiles == null)
		{
			return;
		}

		int		count = _tiles.Count;

		for (int i = 0; i < count; ++i)
		{
			if (forceResetData)
			{
				_tiles[i]._settings = GameSettings.instance.GetThemeSettings(_tiles[i]._theme._id);
			}

			_tiles[i].ResetLockedStatus();
			_tiles[i].SetMasteryStars();
			_tiles[i].ResetTag();
		}
	}

	public void SetThemeUnlockPromo()
	{
		ResetTags();
	}

	public void SetLockStatus(bool locked)
	{
		_locked = locked;

		// Unlocking with a pending tile enters it. A cleared tile is flagged to enter after its
		// art loads; otherwise a click is simulated with a null event. The pending tile is then
		// dropped.
		if (_enterOnUnlock != null && !locked)
		{
			if (_enterOnUnlock.IsCleared)
			{
				_enterOnUnlock._enterAfterArtLoad = true;
			} else
			{
				_enterOnUnlock.OnPointerClick(null);
			}

			_enterOnUnlock	= null;
		}
	}

	public void Reset()
	{
		ResetTags();
		SelectTheme(UiManager.GetFirstTheme());
	}

	public void LockScrolling(bool lockScrolling)
	{
		CanvasGroup		canvasGroup = _scrollRect.GetComponent<CanvasGroup>();

		if (canvasGroup == null)
		{
			FC.Debug.LogError("There's no canvas group on the scroll rect! Something is VERY WRONG!");
		} else
		{
			// Blocking raycasts on the scroll rect's canvas group stops touch input reaching the
			// lobby while locked.
			canvasGroup.blocksRaycasts = !lockScrolling;
		}
	}

	/// <summary>
	/// Clears every tile except the one whose theme id matches; tiles without a theme are only
	/// logged.
	/// </summary>
	public void ClearTiles(string activeThemeId)
	{
		int		tileCount = _tiles.Count;

		for (int i = 0; i < tileCount; ++i)
		{
			UITileNew tile = _tiles[i];

			if (tile != null && tile._theme != null)
			{
				if (tile._theme._id != activeThemeId)
				{
					tile.ClearTile(true, false);
				}
			} else
			{
				FC.Debug.LogError("Tile is null");
			}
		}
	}

	public void Hide()
	{
		// Reset before the active check, so the next Build restores _lastThemeIndex even if Hide
		// returns early.
		_firstBuild = false;

		if (!gameObject.activeSelf)
		{
			return;
		}

		_loadingTrigger._active = true;
		_secondaryLoadingTrigger.gameObject.SetActive(false);

		DOTween.ToAlpha(() => { return _backgroundImage.color; }, x =>
		{
			_backgroundImage.color = x;
		}, 0f, 0.1f);

		int tileCount = _tiles.Count;

		for (int i = 0; i < tileCount; i++)
		{
			_tiles[i].ClearTile(true, true);
		}

		// The promo tile is destroyed and dropped from _tiles, so CreatePromoTile in the next
		// Build makes a fresh one and list indices shift back.
		if (_promoTile != null)
		{
			_tiles.Remove(_promoTile);
			Destroy(_promoTile.gameObject);
			_promoTile = null;

			if (OnSiblingOrderChanged != null)
			{
				OnSiblingOrderChanged();
			}
		}

		gameObject.SetActive(false);

		_instantiatingTiles = false;

		_backgroundImage.sprite = null;

		// Clearing the start time to DateTime.MinValue ends the animation rotation tracked in
		// Update.
		_timeCurrentAnimationRotationStarted = DateTime.MinValue;
		UiManager.instance.UnloadAssets(0.5f, true);
	}

	public void Show()
	{
		gameObject.SetActive(true);

		DOTween.ToAlpha(() => { return _backgroundImage.color; }, x =>
		{
			_backgroundImage.color = x;
		}, 1f, 0.1f);

		LockScrolling(false);

		// Build runs after activation so its coroutines and layout work on an active object.
		Build();
	}

	private void CreateGameSpecificObject()
	{
		if (GameSettings.instance._footprint.tiledLobbyGameSpecificObject != string.Empty)
		{
			GameObject originalObject = Resources.Load(GameSettings.instance._footprint.tiledLobbyGameSpecificObject) as GameObject;
			if (originalObject != null)
			{
				_gameSpecificObject = Instantiate(originalObject);
			}
			if (_gameSpecificObject != null)
			{
				// Assigning parent keeps the world position, which is then set to the world
				// origin.
				_gameSpecificObject.transform.parent = transform;
				_gameSpecificObject.transform.position = Vector3.zero;
			}
		}
	}

	private void DestroyGameSpecificObject()
	{
		Destroy(_gameSpecificObject);
	}

	/// <summary>
	/// In infinite mode, recycles an end tile to the other end by one cell step. Child _tiles.Count
	/// - 1 is taken as the last child. Example: last at x 1000, cell 300, spacing 20 puts the first
	/// tile at 1320 and makes it the last sibling.
	/// </summary>
	public void MoveFirstOrLastSiblingToOtherEnd(bool movingFirstSibling)
	{
		Transform firstSibling		= _tilesGrid.transform.GetChild(0);
		Transform lastSibling		= _tilesGrid.transform.GetChild(_tiles.Count - 1);

		if (movingFirstSibling)
		{
			firstSibling.transform.position = new Vector3(lastSibling.transform.position.x + _tilesGrid.cellSize.x + _tilesGrid.spacing.x, lastSibling.transform.position.y);
			firstSibling.SetAsLastSibling();
		} else
		{
			lastSibling.transform.position = new Vector3(firstSibling.transform.position.x - (_tilesGrid.cellSize.x + _tilesGrid.spacing.x), firstSibling.transform.position.y);
			lastSibling.SetAsFirstSibling();
		}

		OnSiblingOrderChanged();
	}

	public void InfiniteLobbyIntroAnimation()
	{
		// Slides the grid one cell step left over 1.5 s after a 1 s delay, returning the loading
		// trigger to local x 0. This undoes the one-tile offset from Build. Lobby pop-ups are
		// allowed once it ends, or at once when there is no previous theme.
		if (_lastThemeIndex >= 0)
		{
			_tilesGrid.transform.DOMoveX(_tilesGrid.transform.position.x - (_tilesGrid.cellSize.x + _tilesGrid.spacing.x), 1.5f).SetEase(Ease.OutExpo).SetDelay(1.0f).OnComplete(() =>
			{
				UiManager.instance._enteringLobbyAnimationsPlaying = false;
				PromoManager.instance.TryShowingLobbyPopUps();
			});

			_loadingTrigger.transform.DOLocalMoveX(0f, 1.5f);
		} else
		{
			UiManager.instance._enteringLobbyAnimationsPlaying = false;
			PromoManager.instance.TryShowingLobbyPopUps();
		}
	}
}
