using System.Collections.Generic;
using System.Text;
using UnityEngine;


/// <summary>
/// Holds referecnces to Prefabs that are specific to a theme. Intended to
/// to be instantiated in a useful MonoBehavior owned by the SlotMachine system
/// such that SlotMachineMechanics can grab references to them.
/// </summary>
public class SlotMachineThemeConfig : MonoBehaviour
{
	// Strings are not guaranteed to be unique or clean
	public string _name;		// Example: "China Sun"
	/// <summary>
	/// Used as a key by GetThemeNameFromId, which also tries its lowercase form.
	/// </summary>
	public string _id;			// Example: "ChinaSun"

	/// <summary>
	/// The ReelsConfiguration representing this theme's layout.
	/// </summary>
	public ReelsConfig.ReelsConfiguration _reelConfigId = ReelsConfig.ReelsConfiguration.Reels5_Rows3;

	[System.NonSerialized]
	private ReelsConfig __reelsConfig = null;

	/// <summary>
	/// Gets the in-memory representation of the ReelsConfiguration.
	/// </summary>
	/// <value>The _reels config.</value>
	public ReelsConfig _reelsConfig
	{
		// Resolved lazily on first read and then cached; changing _reelConfigId afterwards has no
		// effect on an already cached config.
		get { return __reelsConfig ?? (__reelsConfig = ReelsConfigData.instance.GetConfig(_reelConfigId)); }
	}

	/// <summary>
	/// Determines the type of the tag.
	/// </summary>
	public ThemeSelectorTags.TagType _tagType;

	public GameObject _themeSpecificUIObjectPrefab;

	public GameObject _customMechanicsContainer; // object with all custom behaviors attaches. optional - used to speed up loading

	public Color _tournamentSideBarTextColor = new Color32(154, 99, 0, 255); // 0x9a6300ff

	#region Symbols and animation data

	// A representation of the artwork for this theme.
	[Header("Symbols")]
	public float _3dSymbolHighlightAlpha = 0.7f;
	public Symbol[] _symbols;

	#endregion

	#region Audio
	[Header("Audio")]
	/// <summary>
	/// The default one off line to play when we are showing the result
	/// </summary>
	public AudioPlayerGlobalAudio.VoPack _voPack = AudioPlayerGlobalAudio.VoPack.Male;
	/// <summary>
	/// The themes music clip
	/// </summary>
	public FCMusicClip _music;
	/// <summary>
	/// The reel start SFX
	/// </summary>
	public FCSoundClip _reelStart;
	/// <summary>
	/// The reel stop SFX
	/// </summary>
	public FCSoundClip _reelStop;
	/// <summary>
	/// The suspense sound - defaults to TRON
	/// </summary>
	public FCSoundClip _suspenseSound;
	/// <summary>
	/// The sound played when the EXP head is slamming,  if there is none it just sits there.
	/// </summary>
	public FCSoundClip _laughingHead;

	/// <summary>
	/// Optional sfx that plays during the extended reel animations frames.  Looping one-off sound effect perfect for voices.
	/// </summary>
	public FCSoundClip _reelAnimation;

	/// <summary>
	/// The chance playing when the character checks the EXP meter
	/// </summary>
	public FCSoundClip _chance;

	[System.Serializable]
	public class AudioOverride
	{
		public ReelSpinSFX sfx;
		public FCSoundClip clip;
	}

	/// <summary>
	/// Overrides for various play sounds in the SlotMachine, such as Mystery reveal or Swap
	/// </summary>
	public AudioOverride[] _sfxOverrides;
	#endregion

	#region Min bet
	[Header("Min bet")]
	public bool _useMinBet;
	public int _minBet;
	#endregion

	[System.Serializable]
	public class NewConfig
	{
		public Sprite _reelBg = default;
	}

	[Header("Art config")]
	public NewConfig _config;

	#region Mechanic Configuration
	[Header("Tuning")]
	public TextAsset _tuningConfig = null;		// This is not currently used anywhere
	public bool _use1024Paylines = false;
	public bool _useIslandPays = false;
	public bool _useTallSymbols = false;
	public bool _variableHeightTallSymbols = false;		// Even slightly taller symbols are shortened more like a normal symbol
	public int _tallSymbolHeight = 3;
	public List<SymbolValue> _ignoredTallSymbols = new List<SymbolValue>();
	public bool _usesAlternateFreeSpinSymbol = false;
	public int _scatterWinCount = 3;
	public int _scatterWinCountFreeSpins = 3;
	public SymbolValue _extraSuspenseSymbol = SymbolValue.None;

	public float _expectedWinPerFreeSpin;
	public float _expectedWinPerSpecialSpin;
	public float _expectedWinFromBonus;

	#endregion

	#region Experience
	[Header("Experience")]
	public bool _useCustomExperienceFromBet = false;
	public double _customExperienceFromBet = 0.8;
	#endregion

	#region Tutorial
	[Header("Tutorial")]
	public MachineSymbolTutorial _customTutorial;
	public SymbolValue[] _helpScreenSymbols;
	public int _helpScreenPositions = -1;			// position (of _helpScreenSymbols) that has the main feature offering,  use for adjusting pos in table
	public bool _showPaytableOnStart = false;			// some games need to force open the paytable at the start of a machine
	#endregion

	#region Paytable
	[Header("Pay table")]
	public Paytable.CustomPageInfo[] _paytablePages;
	public bool _useMultiSymbolsPageWithDescLayout = false;
	public MultiSymbolPaytablePageConfig[] _multiSymbolPages;
	#endregion

	#region Bonus Game
	[Header("Bonus Game")]
	public SlotMachineBonusGameType _bonusGameType;
	public GameObject _genericMiniGamePrefab;
	public StaticFreeSpinStartScreen _bonusStartScreenPrefab;
	public bool _canOverrideJackpot = false;

	public bool _bonusAfterPayout = false; //will delay the bonus game until after the player gets their payout	
	#endregion

	#region Options

	[Header("Options")]
	public bool _showRegularMessages = true;
	public bool _playCoinHitSound = true;
	public bool _playExperienceSound = true;

	public bool _alwaysSpewCoinsOnWin = false;

	[SerializeField] private bool _useCustomReelPadding = false;
	[SerializeField] private float _customReelPadding = 3f;

	[SerializeField] private bool _useCustomIconsSize = false;
	[SerializeField] private Vector2 _customIconSize = Vector2.zero;

	public float _ReelPadding { get; private set; }
	public Vector2 _SymbolSize { get; private set; }

	public Vector2 _extraReelMask = Vector2.zero;

	public bool _useInnerShadow = false;

	public bool _scaleSymbolsBasedOnDistance = false;

	public bool _useCustomPaylinesColor = false;
	public Color _customPaylinesColor = Color.white;
	public bool _useRainbowPaylinesColor = false;

	public int _reelStripStart = 3;

	public bool _usePerReelStripStart = false;
	public int[] _perReelStripStart = null;

	public bool _reelsHolderAnimates = false;

	#endregion

	#region RSM Data
	[Header("RSM")]
	public ReelSpinList _reelSpinList;

	#endregion

	#region FX
	[Header("FX")]
	public GameObject _fxPaylinePrefab;
	public GameObject _fxExpandPrefab;
	public GameObject _fxBonusSymbolPrefab;

	public SymbolValue _cometSymbol = SymbolValue.Hi_Bonus;
	public List<SymbolValue> _flyBySymbols = new List<SymbolValue> { SymbolValue.Hi_Bonus, SymbolValue.Hi_Scatter };

	public FrameAnimation _fxSymbolFramePrefab;
	public FrameAnimation _fxTallSymbolFramePrefab;

	public bool _highlightScatterPaylines = true;

	[Header("Lights Vfx")]

	public Color _vfxColorNormalReels = new Color();

	public Color _vfxColorNormalSymbols = new Color();

	public Color _vfxColorSecondaryReels = new Color();

	public Color _vfxColorSecondarySymbols = new Color();
	#endregion

	#region Slot machine parts config
	[Header("Slot Machine Parts Custom Settings")]
	public List<CustomSlotMachineParts.GroupSettings> _partsSettings = new List<CustomSlotMachineParts.GroupSettings>();
	#endregion

	#region Forced result overrides
	public ForcedWinOverride[] _forcedWinOverrides;
	#endregion

	[HideInInspector] public string[] _customMechanicsSerialized;
	[HideInInspector] public string[] _customMechanicsTypes;			// for editor

	public void Init()
	{
		// Init must run before _SymbolSize or _ReelPadding are read; until then both hold default
		// values.
		_SymbolSize = _useCustomIconsSize ? _customIconSize : new Vector2(_reelsConfig._SymbolWidth, _reelsConfig._SymbolHeight);

		if (GameLoadingManager._tabletSlotMachine && GameSettings.instance._isLights)
		{
			// Tablet lights layout shrinks symbols slightly, e.g. 100x100 becomes 99.895x96.5.
			// This is applied after the custom size choice, so it also affects custom sizes.
			_SymbolSize += new Vector2(-0.105f, -3.5f);
		}

		// Falls back to the reel layout's padding unless the custom padding is enabled.
		_ReelPadding = _useCustomReelPadding ? _customReelPadding : _reelsConfig._ReelPadding;
	}

	#region exception theme ids
	/// <summary>
	/// Ids whose display name cannot be derived from case splitting. Keys are matched exactly
	/// first, then against the lowercased id, so the lowercase keys match any casing.
	/// </summary>
	private static Dictionary<string, string> _themeIdExceptions = new Dictionary<string, string>
	{
		{ "Buffalo", "Buffalo Charge" },
		{ "Dracula", "Dracula's Bride" },
		{ "KingArthur", "Secrets of Camelot" }, 
		{ "PeterPan", "Flight to Neverland" },
		{ "Zeus", "Mighty Zeus" },
		{ "piratescove", "Pirate Cove" },
		{ "vegaslights", "Vegas Lights" },
		{ "heartoftheocean", "Heart of the Ocean" },
		{ "BeautyBeast", "Beauty and Beast" },
		{ "jewelofthenile", "Jewel of the Nile" },
		{ "gorillariches", "Gorilla Riches" },
		{ "rhinocharge", "Rhino Charge" },
		{ "diamonddoublerev", "Diamond Double" },
		{ "double7rev", "Double 7" },
		{ "fivexpayrev", "5x Times Pay" },
		{ "fivexstarsrev", "5x Stars" },
		{ "libertybellrev", "Liberty Bell" },
		{ "luckycloverrev", "Lucky Clover" },
		{ "redwildsevensrev", "Red Wild Sevens" },
		{ "wildtriplecherryrev", "Wild Triple Cherry" }
	};
	#endregion

	/// <summary>
	/// Returns an empty string for null or empty ids. Otherwise the first letter is uppercased and
	/// a space is inserted before each later capital, e.g. "ChinaSun" gives "China Sun".
	/// All-lowercase ids not in the table get no spaces.
	/// </summary>
	public static string GetThemeNameFromId(string id)
	{
		if (string.IsNullOrEmpty(id))
			return string.Empty;

		string idLower = id.ToLower();

		if (_themeIdExceptions.ContainsKey(id))
			return _themeIdExceptions[id];
		if (_themeIdExceptions.ContainsKey(idLower))
			return _themeIdExceptions[idLower];

		StringBuilder sb = new StringBuilder(id.Length * 2);

		sb.Append(id[0].ToString().ToUpper());
		for (int i = 1; i < id.Length; ++i)
		{
			// Add space on split case
			if (char.IsUpper(id[i]) && id[i - 1] != ' ') sb.Append(' ');

			// Append character after space if necessary
			sb.Append(id[i]);
		}

		return sb.ToString();
	}

	/// <summary>
	/// The comet symbol always counts as a fly-by, even when the list is null.
	/// </summary>
	public bool IsFlyBySymbol(SymbolValue sv) 		{
		if (_cometSymbol == sv) {
			return true;
		}
		if (null != _flyBySymbols) {
			if (_flyBySymbols.Contains(sv)) {
				return true;
			}
			return false;
		}
		return false;
	}

	public SlotMachineThemeConfig _themeConfig
	{
		get { return this; }
	}

	public SlotMachineThemeConfig _themeConfigNew
	{
		// Always null on this type.
		get { return null; } 
	}

	/// <summary>
	/// Ways-to-pay and island-pays themes report the layout's ways count instead of the resolver's
	/// payline list. Both depend on the SlotMachine singleton being set up.
	/// </summary>
	internal int GetNumPaylines()
	{
		if (_use1024Paylines || _useIslandPays)
			return SlotMachine.instance._model._reelsConfig._WaysToPayLineCount;

		else
			return SlotMachine.instance._spinResolver._payLines.Count;
	}
}
