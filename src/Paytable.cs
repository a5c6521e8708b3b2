/*
 * Builds and runs the paytable window: each time it is shown, BeforeShow sorts the slot machine's
 * symbols into buckets by their paytable hints and value range, then creates pages through
 * CreatePage in a fixed order. Theme-specific custom pages come first and can suppress all the
 * generated ones. Pages live in _pages and one is active at a time: SyncShowPage switches pages
 * and copies the page's caption into the window's caption boxes, and the back and forward handlers
 * wrap around. SetPageToLayout may be called before any page exists, in which case it is stored
 * and replayed after building. While shown, the reels and the animations root are disabled, and
 * Hide restores them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// The static helpers further down read SlotMachine.instance directly, while the instance methods
/// use the reference cached in Awake.
/// </summary>
public class Paytable : FullScreenWindow
{
	public PaytablePage _pagePrefab;
	public PaytableSymbol _symbolPrefab;
	public PaytablePayline _paylinePrefab;
	public Transform _backButton;
	public Transform _forwardButton;
	public Canvas _canvas;
	public RectTransform _panelMain;
	public Transform _rootPages;

	/// <summary>
	/// When true, wild, bonus and scatter symbols each get a description page from
	/// CreateSpecialSymbolsPages; when false, the special bucket is laid out in grid pages like the
	/// other symbols.
	/// </summary>
	public bool _oneSpecialSymbolPerPage = true;
	/// <summary>
	/// Chunk size for CreatePaylinesPages; for example 50 lines at 30 per page give pages of 30 and
	/// 20.
	/// </summary>
	public int _maxNumberOfPaylinesPerPage = 30;
	public int _tallSymbolsPerPage = 2;
	/// <summary>
	/// Chunk size for CreateSymbolsPages; for example 8 symbols at 6 per page give pages of 6 and
	/// 2.
	/// </summary>
	public int _symbolsPerPage = 6;
	/// <summary>
	/// Template for the ways-to-pay page; FormatWaysToPayText replaces the %MIN_BET%,
	/// %PAYLINES_LITERAL%, %SPECIAL% and %BASEBET% tokens.
	/// </summary>
	[MultilineAttribute]
	public string _waysToPayText = "Playing ways to pay machine.";

	public TextBoxProxy _caption;
	public TextBoxProxy _captionDetails;
	public string _defaultCaptionText = "PAY TABLE";

	/// <summary>
	/// When set, BeforeShow turns the entry transition off and mutes open and close sounds;
	/// AfterShow turns the sounds back on.
	/// </summary>
	public bool _themeStart;
	/// <summary>
	/// False while BeforeShow rebuilds pages; set true only in AfterShow once the window is
	/// actually shown.
	/// </summary>
	[HideInInspector]
	public bool _doneLoading;

	private List<PaytablePage> _pages = new List<PaytablePage>();
	/// <summary>
	/// -1 means no page is shown; it is reset before each rebuild so SyncShowPage's early return
	/// cannot skip the first page.
	/// </summary>
	private int _currentPage = -1;
	/// <summary>
	/// Index shown at the end of BeforeShow; it is set by SetPageToLayout and kept across shows.
	/// </summary>
	private int _startPage = 0;
	/// <summary>
	/// Deferred SetPageToLayout call captured before setup; BeforeShow invokes it after building
	/// pages and does not clear it.
	/// </summary>
	private Action _setStartPage;
	/// <summary>
	/// Set after the first build and never reset here, so later SetPageToLayout calls act at once.
	/// </summary>
	private bool _isSetup = false;
	private SlotMachine _slotMachine;

	public static Paytable instance;

	/// <summary>
	/// Serializable description of a theme page: caption, details, sprite, and a flag that makes it
	/// replace the generated pages.
	/// </summary>
	[Serializable]
	public class CustomPageInfo
	{
		public string _captionText;
		public string _detailsText;
		public Sprite _sprite;
		public bool _singlePage;
	}
	
	/// <summary>
	/// The static instance is assigned before base.Awake runs, and SlotMachine.instance must
	/// already exist because it is cached here for every later method.
	/// </summary>
	public override void Awake()
	{
		instance = this;
		base.Awake();
		
		_slotMachine = SlotMachine.instance;
		_expandFromPosition = null;

		if(_canvas != null)
			_canvas.worldCamera = CameraLocator.instance._ui;
	}

	public override void Start()
	{
		// The classic setting switches both transitions to slide before the base class starts.
		if(GameSettings.instance._isClassic)
		{
			_transitionIn = TransitionType.slide;
			_transitionOut = TransitionType.slide;
		}
		
		base.Start ();
		DoneLoading ();
	}

	protected override void BeforeShow ()
	{
		base.BeforeShow ();
		// Returns before any page or flag is touched, so pages from an earlier show stay as they
		// were.
		if(_slotMachine == null)
		{
			ZENLANIX.Debug.LogError ("SlotMachine is null.");
			return;
		}

		_doneLoading = false;

		// Pages from an earlier show are removed so each show builds a fresh set.
		foreach(var oldPage in _pages)
		{
			if(oldPage != null)
			{
				oldPage.gameObject.SetActive(false);
				Destroy(oldPage.gameObject);
			}
		}
		_pages.Clear();
		_currentPage = -1;
		
		var allSymbols = new List<Symbol>(_slotMachine._model._symbolCollectionManagerModel._symbols);
		var payouts = _slotMachine._spinResolver._payoutTable.GetGroupPayouts();
		
		var lowSymbols = new List<Symbol>();
		var mediumSymbols = new List<Symbol>();
		var specialSymbols = new List<Symbol>();
		var wholeScreenSymbols = new List<Symbol>();
		var expandingSymbols = new List<Symbol>();
		var tallSymbols = new List<Symbol>();

		// One list per configured multi-symbol page, index-aligned with _multiSymbolPages so
		// CreateMultiSymbolsWithDescPages can pair list i with config i.
		var multiSymbolPageSymbols = new List<List<Symbol>>();
		if(_slotMachine._themeConfig._useMultiSymbolsPageWithDescLayout)
		{
			for(int i = 0, len = _slotMachine._themeConfig._multiSymbolPages.Length; i < len; i++)
			{
				multiSymbolPageSymbols.Add(new List<Symbol>());
			}
		}
		
		// A symbol is first placed on every multi-symbol page that lists its value. It is then
		// either skipped because a group page shows it, or put into the expanding or whole-screen
		// buckets, or put into exactly one of the tall, low, medium or special buckets.
		foreach(var symbol in allSymbols)
		{
			bool alreadyAdded = false;

			if(_slotMachine._themeConfig._useMultiSymbolsPageWithDescLayout)
			{
				for(int i = 0, len = _slotMachine._themeConfig._multiSymbolPages.Length; i < len; i++)
				{
					var moveSymbols = _slotMachine._themeConfig._multiSymbolPages[i]._symbolsForMultiSymbolPage;
					for(int j = 0, jLen = moveSymbols.Length; j < jLen; j++)
					{
						if(symbol._value == moveSymbols[j])
						{
							multiSymbolPageSymbols[i].Add(symbol);
							alreadyAdded = true; // added to Group page to make that page single symbol.
							break;
						}
					}
				}
			}
			
			// The hidden check comes after multi-symbol placement, so a hidden symbol can still
			// appear on a multi-symbol page.
			if(symbol._paytableHints._hidden)
				continue; // no need to add hidden symbols

			{
				bool isMovingSymbol = false;
				// Symbols already on a multi-symbol page skip the group-payout check; otherwise
				// any group payout containing the value sends the symbol only to its group page.
				if(!alreadyAdded)
				{
					foreach(var payout in payouts)
					{
						if(payout._source._symbols.Contains(symbol._value))
						{
							isMovingSymbol = true;
							break;
						}
					}
				}
				
				if(isMovingSymbol)
				{
					// do nothing is Tallor Regular Moving symbol.
					continue; // no need to add, already on the group page.
				}
				else if(symbol._paytableHints._isExpandingSymbol)
				{
					// Expanding symbols are bucketed even when already placed on a multi-symbol
					// page, and they never reach the value buckets.
					expandingSymbols.Add(symbol);
					alreadyAdded = true;
				}
				else if(symbol._paytableHints._wholeScreen && !alreadyAdded)
				{
					wholeScreenSymbols.Add(symbol);

					// With _duplicateInAllList the symbol gets its own whole-screen page and also
					// appears in the tall, low, medium or special grids.
					if(symbol._paytableHints._duplicateInAllList)
						alreadyAdded = false; // do not skip checking for the entry in the lows, mids, or highs
					else
						alreadyAdded = true; // clear it up for the next paytable page
				}

				// The tall flag wins over the value. Values up to Low7 default to low unless
				// flagged mid, values up to Mid7 default to medium unless flagged low, and
				// anything above goes to the special bucket.
				if(!alreadyAdded)
				{
					if(symbol._paytableHints._isTallSymbol)
					{
						tallSymbols.Add(symbol);
					}
					else if(symbol._value <= SymbolValue.Low7)
					{
						if(symbol._paytableHints._isMidSymbol)
						{
							mediumSymbols.Add(symbol);
						}
						else
						{
							lowSymbols.Add(symbol);
						}
					}
					else if(symbol._value <= SymbolValue.Mid7)
					{
						if(symbol._paytableHints._isLowSymbol)
						{
							lowSymbols.Add(symbol);
						}
						else
						{
							mediumSymbols.Add(symbol);
						}
					}
					else
					{
						specialSymbols.Add(symbol);
					}
				}
			}
		}

		// check if there is a Hi_Wild symbol, make sure it's first so it's the feature page that gets created
		Symbol wildSymbol = specialSymbols.Find(s => s._value == SymbolValue.Hi_Wild);

		if(wildSymbol != null)
		{
			specialSymbols.Remove(wildSymbol);
			specialSymbols.Insert(0, wildSymbol);
		}

		// check if there is a Hi_Scatter symbol, make sure it's first so it's the feature page that gets created
		Symbol scatterSymbol = specialSymbols.Find(s => s._value == SymbolValue.Hi_Scatter);

		if(scatterSymbol != null)
		{
			specialSymbols.Remove(scatterSymbol);
			specialSymbols.Insert(0, scatterSymbol);
		}

		// check if there is a Hi_Bonus symbol, make sure it's first so it's the feature page that gets created
		Symbol bonusSymbol = specialSymbols.Find(s => s._value == SymbolValue.Hi_Bonus);

		if(bonusSymbol != null)
		{
			specialSymbols.Remove(bonusSymbol);
			specialSymbols.Insert(0, bonusSymbol);
		}
		
		// SymbolSort orders by descending enum value, so within each bucket higher values come
		// first.
		wholeScreenSymbols.Sort(SymbolSort);
		tallSymbols.Sort(SymbolSort);
		specialSymbols.Sort(SymbolSort);
		mediumSymbols.Sort(SymbolSort);
		lowSymbols.Sort(SymbolSort);

		// Set by any custom page marked _singlePage; the theme's custom pages are then the only
		// pages.
		bool skipOtherPages = false;
		CreateThemeSpecificPages(ref skipOtherPages);

		// The call order fixes page order, which drives navigation and the skip counting in
		// SetPageToLayout.
		if(!skipOtherPages)
		{
			// create pages
			if(!_oneSpecialSymbolPerPage)
				CreateSymbolsPages(specialSymbols);

			// This path receives every symbol rather than the special bucket and picks wild, bonus
			// and scatter itself.
			if(_oneSpecialSymbolPerPage)
				CreateSpecialSymbolsPages(allSymbols);

			CreateTallSymbolsPages(tallSymbols);
			CreateWholeScreenSymbolsPages(wholeScreenSymbols);
			CreateSymbolsPages(mediumSymbols);
			CreateGroupsPages(payouts);
			CreateSymbolsPages(lowSymbols);
			CreateMultiSymbolsWithDescPages(multiSymbolPageSymbols, _slotMachine._themeConfig._multiSymbolPages);
		
			CreateExpandingSymbolsPages(expandingSymbols);
		
			CreatePaylinesPages();

			if(TournamentDataManager.instance.TournamentActive(true))
			{
				CreateTournamentPage();
			}
		}
		
		_isSetup = true;

		// The replayed call sets _startPage and shows that page, so the next SyncShowPage returns
		// early on the matching index.
		if(_setStartPage != null)
			_setStartPage();

		// Without a deferred request this shows page 0, or the index remembered from an earlier
		// SetPageToLayout.
		SyncShowPage(_startPage);

		if(_themeStart)
		{
			_transitionIn = TransitionType.none;
			_playOpenCloseSounds = false;
		}
	}

	protected override void AfterShow ()
	{
		base.AfterShow ();

		_playOpenCloseSounds = true;
		
		// Reels and the animations root are only hidden when the show actually completed.
		if(_shown)
		{
			// disable reels
			if(_slotMachine._reelsHolder != null)
			{
				_slotMachine._reelsHolder.gameObject.SetActive(false);
			}
			
			// disable the animations camera
			OffScreenCameras.instance._animationsRoot.gameObject.SetActive(false);

			_doneLoading = true;
		}
	}
	
	/// <summary>
	/// Restores the reels and the animations root whether or not AfterShow hid them, then tells
	/// UiManager the paytable closed.
	/// </summary>
	public override void Hide(bool overrideAdvance, bool runPendingActions = true)
	{
		base.Hide (overrideAdvance, runPendingActions);
		
		if(_slotMachine._reelsHolder != null)
		{
			_slotMachine._reelsHolder.gameObject.SetActive(true);
		}
		
		// re-enable the animations camera
		OffScreenCameras.instance._animationsRoot.gameObject.SetActive(true);
		
		UiManager.instance.PaytableClosed();
	}
	
	// this theme has custom pages -

	private void CreateThemeSpecificPages(ref bool skipOtherPages)
	{
		// Every custom entry gets a page, even when one of them sets skipOtherPages; a missing or
		// empty array adds nothing.
		var customPageInfo = _slotMachine._themeConfig._paytablePages;

		if(customPageInfo == null || customPageInfo.Length == 0)
			return;

		foreach(var customPage in customPageInfo)
		{
			if(customPage._singlePage)
				skipOtherPages = true;

			PaytablePage page = CreatePage();
			page.SetData(this, PaytablePage.Layout.CustomPage, customPage);
			page.SetCaption(customPage._captionText, customPage._detailsText);
		}
	}

	/// <summary>
	/// List i is paired with config i because both come from the same _multiSymbolPages array. When
	/// _showGroupPayouts is set, the last group payout whose source name equals _groupName is
	/// attached; otherwise the payout is null.
	/// </summary>
	private void CreateMultiSymbolsWithDescPages(List<List<Symbol>> multiSymbolPageSymbols, MultiSymbolPaytablePageConfig[] configs)
	{
		if(configs == null || multiSymbolPageSymbols == null || multiSymbolPageSymbols.Count == 0)
			return;
		
		for(int i = 0, len = configs.Length; i < len; i++)
		{
			PayoutTable.Entry payout = null;
			if(configs[i]._showGroupPayouts)
			{
				var payouts = _slotMachine._spinResolver._payoutTable.GetGroupPayouts();
				for(int j = 0, jLen = payouts.Count; j < jLen; j++)
				{
					if(payouts[j]._source._name == configs[i]._groupName)
						payout = payouts[j];
				}
			}
			
			PaytablePage page = CreatePage();
			page.SetData(this, PaytablePage.Layout.MultipleSymbolsWithDescription, multiSymbolPageSymbols[i], _symbolPrefab, configs[i], payout);
			page.SetCaption(configs[i]._paytableInfoForMultiSymbolPage._caption, string.Empty);
		}
	}

	// a normal symbols page can have as many symbols as you want on one page
	// by default 6 are on the page. only symbols that are not expanding or whole screen symbols.
	
	private void CreateSymbolsPages(List<Symbol> symbols)
	{
		// With 6 per page and 8 symbols, i=5 flushes six symbols and i=7 flushes the remaining
		// two; every page gets the shared line-count caption.
		if(symbols.Count == 0)
			return;
		
		var tempPageSymbols = new List<Symbol>();
		for(int i = 0; i < symbols.Count; ++i)
		{
			tempPageSymbols.Add(symbols[i]);

			// are we on the last symbol? OR is it time to add a new page?
			if((i + 1) % _symbolsPerPage == 0 || i == symbols.Count - 1)
			{
				if(tempPageSymbols.Count > 0)
				{
					PaytablePage page = CreatePage();
					page.SetData(this, PaytablePage.Layout.Symbols, tempPageSymbols, _symbolPrefab);
					SetSymbolsCaption(page);

					// clear out our temp symbols array for the next page
					tempPageSymbols.Clear();
				}
			}
		}
	}
	
	// tall symbols are 3 reels wide pages
	
	private void CreateTallSymbolsPages(List<Symbol> symbols)
	{
		// make a single page for every x tall symbols -
		var tempPageSymbols = new List<Symbol>();
		// Chunks by _tallSymbolsPerPage, so 3 tall symbols at 2 per page give pages of 2 and 1. A
		// theme tall height above 2 selects the full-height layout.
		for(int i = 0; i < symbols.Count; ++i)
		{
			tempPageSymbols.Add(symbols[i]);
			
			// are we on the last symbol? OR is it time to add a new page?
			if((i + 1) % _tallSymbolsPerPage == 0 || i == symbols.Count - 1)
			{
				if(tempPageSymbols.Count > 0)
				{
					PaytablePage page = CreatePage();

					if(_slotMachine._themeConfig._tallSymbolHeight > 2)
						page.SetData(this, PaytablePage.Layout.TallSymbolsFull, tempPageSymbols, _symbolPrefab);
					else
						page.SetData(this, PaytablePage.Layout.TallSymbols, tempPageSymbols, _symbolPrefab);

					// caption
					SetSymbolsCaption(page);
					
					// clear out our temp symbols array for the next page
					tempPageSymbols.Clear();
				}
			}
		}
	}
	
	// json moving symbols defined in these instances

	private void CreateGroupsPages(List<PayoutTable.Entry> groups)
	{
		// don't create pages for these groups -
		var skipGroupNames = new List<string>();
		// Groups named by a multi-symbol page are shown there with their payout, so they get no
		// separate group page.
		if(
			_slotMachine._themeConfig._multiSymbolPages != null &&
			_slotMachine._themeConfig._multiSymbolPages.Length > 0)
		{
			for(int i = 0, len = _slotMachine._themeConfig._multiSymbolPages.Length; i < len; i++)
			{
				if(_slotMachine._themeConfig._multiSymbolPages[i]._groupName.IsNotEmpty())
					skipGroupNames.Add(_slotMachine._themeConfig._multiSymbolPages[i]._groupName);
			}
		}
		
		for(int i = 0; i < groups.Count; ++i)
		{
			var group = groups[i];
			if(group == null)
				continue;
			
			if(skipGroupNames.Count > 0 && skipGroupNames.Contains(group._source._name))
				continue;
			
			var symbols = new List<Symbol>();
			// Each value maps to the first model symbol with that value, and values missing from
			// the model are dropped; inserting at index 0 reverses the group's listed order.
			foreach(var symbolValue in group._source._symbols)
			{
				foreach(var symbol in _slotMachine._model._symbolCollectionManagerModel._symbols)
				{
					if(symbol._value == symbolValue)
					{
						symbols.Insert(0, symbol);
						break;
					}
				}
			}

			PaytablePage page = CreatePage();
			// More than three symbols switch to the horizontal group layout.
			if(symbols.Count > 3)
			{
				page.SetData(this, PaytablePage.Layout.GroupSymbolsHorizontal, symbols, _symbolPrefab, group);
			}
			else
			{
				page.SetData(this, PaytablePage.Layout.GroupSymbols, symbols, _symbolPrefab, group);
			}
		}
	}

	// create the tournament page -
	private void CreateTournamentPage()
	{
		// create a page for the tournament symbol -
		PaytablePage page = CreatePage();

		String prizeTitle = "";
		String prizeDesc = "";

		// A progressive tournament gets its own layout and fixed texts; any other active
		// tournament uses the plain tournament layout.
		if(TournamentDataManager.instance.ProgressiveTournamentActive())
		{
			prizeTitle = "Progressive Jackpot";
			prizeDesc = "Massive JACKPOT! Bet BIG to Win!";
			page.SetData(this, PaytablePage.Layout.ProgressiveTournament);
		}
		else
		{
			prizeTitle = "TOURNAMENT BONUS!";
			prizeDesc = "Bet BIG for a chance to win extra BONUS coins and BONUS experience!";
			page.SetData(this, PaytablePage.Layout.Tournament);
		}

		page.SetCaption(prizeTitle, prizeDesc);
	}
	
	private void SetSymbolsCaption(PaytablePage page)
	{
		// The count comes from the theme config. The unit is "ways" when the 1024 flag is set,
		// otherwise "line" or "lines" by the spin resolver's count, e.g. "This game plays 25
		// lines."
		int numPaylines = _slotMachine._themeConfig.GetNumPaylines();
		string lp = "ways";
		if(!_slotMachine._themeConfig._use1024Paylines)
			lp = _slotMachine._spinResolver._numPayLines == 1 ? "line" : "lines";
		
		string detailsText = string.Format("This game plays {0} {1}.", numPaylines, lp);
		page.SetCaption(_defaultCaptionText, detailsText);
	}
	
	private void CreateExpandingSymbolsPages(List<Symbol> symbols)
	{
		// One page per expanding symbol, all with the same fixed details text.
		for(int i = 0; i < symbols.Count; ++i)
		{
			PaytablePage page = CreatePage();
			
			Symbol symbol = symbols[i];
			page.SetData(this, PaytablePage.Layout.ExpandingSymbol, symbol, _symbolPrefab);
			page.SetCaption(GetSymbolCaption(symbol), "Chance to EXPAND making its entire reel WILD!");
		}
	}
	
	private void CreateWholeScreenSymbolsPages(List<Symbol> symbols)
	{
		// One page per hint, the primary hint first and then any additional ones. Captions always
		// come from the primary hints, and tall symbols use a layout that takes no hint.
		foreach(var symbol in symbols)
		{
			List<Symbol.PaytableHints> hints = new List<Symbol.PaytableHints>();
			hints.Add(symbol._paytableHints);
			
			if(symbol._additionalPaytableHints != null &&
			   symbol._additionalPaytableHints.Length > 0)
			{
				hints.AddRange(symbol._additionalPaytableHints);
			}
			
			foreach(var hint in hints)
			{
				PaytablePage page = CreatePage();
				
				if(symbol._paytableHints._isTallSymbol)
				{
					page.SetData(this, PaytablePage.Layout.TallSymbolWithDescription, symbol, _symbolPrefab);
				}
				else
				{
					page.SetData(this, PaytablePage.Layout.SymbolWithDescription, symbol, _symbolPrefab, hint);
				}
				
				page.SetCaption(GetSymbolCaption(symbol), GetSymbolCaptionDetails(symbol));
			}
		}
	}
	
	// any special symbol (high symbols) get their own page -

	private void CreateSpecialSymbolsPages(List<Symbol> symbols)
	{
		// Walks the model order and skips hidden and expanding symbols; only wild, bonus and
		// scatter values produce pages, one per hint.
		foreach(var symbol in symbols)
		{
			if(symbol._paytableHints._hidden)
				continue;
			
			Symbol foundSymbol = null;
			if(symbol._paytableHints._isExpandingSymbol)
			{
				continue;
			}
			else
			{
				switch(symbol._value)
				{
					case SymbolValue.Hi_Wild: foundSymbol = symbol; break;
					case SymbolValue.Hi_Bonus: foundSymbol = symbol; break;
					case SymbolValue.Hi_Scatter: foundSymbol = symbol; break;
				}
			}
			
			if(foundSymbol != null)
			{
				List<Symbol.PaytableHints> hints = new List<Symbol.PaytableHints>();
				hints.Add(symbol._paytableHints);
				
				if(symbol._additionalPaytableHints != null &&
				   symbol._additionalPaytableHints.Length > 0)
				{
					hints.AddRange(symbol._additionalPaytableHints);
				}
				
				foreach(var hint in hints)
				{
					PaytablePage page = CreatePage();
					
					if(foundSymbol._paytableHints._isTallSymbol)
					{
						page.SetData(this, PaytablePage.Layout.TallSymbolWithDescription, symbol, _symbolPrefab);
					}
					else
					{
						page.SetData(this, PaytablePage.Layout.SymbolWithDescription, symbol, _symbolPrefab, hint);
					}
					
					page.SetCaption(GetSymbolCaption(symbol), GetSymbolCaptionDetails(symbol));
				}
			}
		}
	}
	
	private void CreatePaylinesPages()
	{
		// Ways-to-pay machines get a single page: 243 ways for the 3x5 reel config and 1024 for
		// any other.
		if(_slotMachine._themeConfig._use1024Paylines)
		{
			// create one page with some info also -
			PaytablePage page = CreatePage();

			page.SetData(this, PaytablePage.Layout.Paylines1024, FormatWaysToPayText(_waysToPayText));

			// e.g. 243 ways to win OR 1024 ways to win -
			int numWays = _slotMachine._themeConfig._reelConfigId == ReelsConfig.ReelsConfiguration.Config3x5 ? 243 : 1024;
			page.SetCaption(String.Format("{0} WAYS TO WIN", numWays), string.Empty);
			return;
		}

		List<int[]> tempPageLines = new List<int[]>();
		var payLines = SlotMachine.instance._spinResolver._payLines;
		int linesTotal = payLines.Count;
		// The start index passed to each page is (i / max) * max; at i=49 with max 30 that is 30,
		// the index of the first line on that page.
		for(int i = 0; i < linesTotal; ++i)
		{
			int[] line = payLines[i];
			tempPageLines.Add(line);

			// are we on the last payline? OR is it time to add a new page?
			if((i + 1) % _maxNumberOfPaylinesPerPage == 0 || i == linesTotal - 1)
			{
				PaytablePage page = CreatePage();
				page.SetData(this, PaytablePage.Layout.Paylines, tempPageLines, ((i / _maxNumberOfPaylinesPerPage) * _maxNumberOfPaylinesPerPage), _slotMachine._themeConfig._reelConfigId, _paylinePrefab);
				
				string onText = "All pays left to right";
				// The scatter exception is appended only when the CustomScatterPayout mechanic
				// exists and the model has a Hi_Scatter symbol, using the first one's name.
				var scatter = SlotMachine.instance._model.GetCustomMechanics<CustomScatterPayout>();
				if(scatter != null)
				{
					var symbols = new List<Symbol>(_slotMachine._model._symbolCollectionManagerModel._symbols);
					var scatterSymbol = symbols.Where(s=>s._value == SymbolValue.Hi_Scatter).ToArray();
					if(scatterSymbol != null && scatterSymbol.Length > 0)
						onText += " except " + scatterSymbol[0]._name.ToUpper() + " which pays ANY";
				}

				page.SetCaption(String.Format("{0} PAY LINES", linesTotal), onText);
				
				// clear our temp payline element
				tempPageLines.Clear();
			}
		}
	}
	
	
	/// <summary>
	/// A non-empty hint caption wins. Otherwise a wild named "Wild" becomes "WILD SYMBOL", a wild
	/// named "Tiger" becomes "WILD TIGER", and a plain "Cherry" becomes "CHERRY SYMBOL".
	/// </summary>
	private string GetSymbolCaption(Symbol symbol)
	{
		// hint will override this caption -
		if(symbol._paytableHints._caption != string.Empty)
		{
			return symbol._paytableHints._caption;
		}

		// high symbols and wild need different captions
		switch(symbol._value)
		{
			case SymbolValue.Hi_Bonus:
				return GetBonusGameName().ToUpper() + " BONUS";

			case SymbolValue.Hi_Scatter:
				return "FREE SPINS";

			case SymbolValue.Hi_Wild:
				if(symbol._name.ToUpper() == "WILD")
				{
					return symbol._name.ToUpper() + " SYMBOL";
				}
				return "WILD " + symbol._name.ToUpper();
		}

		return (symbol._name + " symbol").ToUpper();
	}

	/// <summary>
	/// A non-empty hint wins. Otherwise bonus text depends on the bonus game type, scatter text
	/// uses GetFreeSpinsAmount and wild text lists the bonus and scatter names; other symbols
	/// return empty, which hides the details box.
	/// </summary>
	private string GetSymbolCaptionDetails(Symbol symbol)
	{
		// hint will override this caption -
		if(symbol._paytableHints._captionDetails != string.Empty)
		{
			return symbol._paytableHints._captionDetails;
		}
		
		switch(symbol._value)
		{
		case SymbolValue.Hi_Bonus:
			switch(_slotMachine._themeConfig._bonusGameType)
			{
				case SlotMachineBonusGameType.OldBonus:
				case SlotMachineBonusGameType.Pachinko:
					return "WIN BIG with 10 FREE Pachinko Balls!";

				case SlotMachineBonusGameType.ProgressivePick:
					return "Find the PRIZE to WIN BIG!";

				default:
					return "WIN BIG with the " + _slotMachine._themeConfig._name + " BONUS GAME!";
			}
		case SymbolValue.Hi_Scatter:
			return "Go for BIG WINS with " + GetFreeSpinsAmount() + " FREE SPINS!";
		case SymbolValue.Hi_Wild:
			return "Substitutes for ALL symbols except " + GetBonusAndScatterNames() + ".";
		}
		
		return string.Empty;
	}

	/// <summary>
	/// Pachinko and OldBonus give "pachinko". Otherwise the mini-game prefab's non-empty name is
	/// used, falling back to the theme name; callers uppercase the result.
	/// </summary>
	public static string GetBonusGameName()
	{
		SlotMachine slotMachine = SlotMachine.instance;
		if(slotMachine._themeConfig._bonusGameType == SlotMachineBonusGameType.Pachinko ||
		   slotMachine._themeConfig._bonusGameType == SlotMachineBonusGameType.OldBonus)
		{
			return "pachinko";
		}

		if(slotMachine._themeConfig._genericMiniGamePrefab != null)
		{
			MiniGameBase miniGameBase = slotMachine._themeConfig._genericMiniGamePrefab.GetComponent<MiniGameBase>();
			if(miniGameBase != null)
			{
				if(miniGameBase._name != string.Empty)
				{
					return miniGameBase._name;
				}
			}
		}

		return slotMachine._themeConfig._name;
	}

	/// <summary>
	/// Without CustomFreeSpins this returns "5". If _on5Amount is 10 and _on2Amount is 5 it returns
	/// "up to 10"; when the two are equal, it returns that shared count.
	/// </summary>
	public static string GetFreeSpinsAmount()
	{
		SlotMachine slotMachine = SlotMachine.instance;
		var customFreeSpins = slotMachine._model.GetCustomMechanics<CustomFreeSpins>();
		if(customFreeSpins == null)
		{
			return "5";
		}

		if(customFreeSpins._on5Amount != customFreeSpins._on2Amount)
		{
			return "up to " + customFreeSpins._on5Amount;
		}

		return customFreeSpins._on2Amount.ToString();
	}
	
	/// <summary>
	/// Parents the page with worldPositionStays false and resets its scale and position; appending
	/// to _pages makes creation order equal page index.
	/// </summary>
	private PaytablePage CreatePage()
	{
		PaytablePage page = Instantiate(_pagePrefab);
		page._t.SetParent(_rootPages, false);
		page._t.localScale = Vector3.one;
		page._t.localPosition = Vector3.zero;

		_pages.Add(page);
		
		return page;
	}
	
	// sequence of pages -

	private void SyncShowPage(int pageIndex)
	{
		// Returns early if the index is already current. Otherwise the index is clamped, only the
		// matching page is activated and its stored caption copied, and _currentPage changes only
		// when a page matches.
		if(_currentPage == pageIndex)
			return;
		
		pageIndex = Mathf.Clamp(pageIndex, 0, _pages.Count);
		
		for(int i = 0; i < _pages.Count; ++i)
		{
			if(i == pageIndex)
			{
				_pages[i].gameObject.SetActive(true);
				SetCaption(_pages[i]._captionText, _pages[i]._detailsText);
				
				_currentPage = pageIndex;
			}
			else
			{
				_pages[i].gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Hides the back button on the first page and the forward button on the last page.
	/// </summary>
	private void SyncButtonsState()
	{
		// only show back button if not the first page
		_backButton.gameObject.SetActive(_currentPage == 0 ? false : true);

		// only show forward button if not the last page
		_forwardButton.gameObject.SetActive(_currentPage == _pages.Count - 1 ? false : true);
	}
	
	/// <summary>
	/// An empty caption falls back to _defaultCaptionText, and empty details hide the details box
	/// rather than showing a blank one.
	/// </summary>
	public void SetCaption(string caption, string details)
	{
		if(_caption != null)
			_caption.text = caption != string.Empty ? caption : _defaultCaptionText;
		
		if(_captionDetails != null)
		{
			if(details != string.Empty)
			{
				_captionDetails.gameObject.SetActive(true);
				_captionDetails.text = details;
			}
			else
			{
				_captionDetails.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Wraps around: back from page 0 shows the last page.
	/// </summary>
	public void BackOnClick()
	{
		int nextPage = _currentPage - 1;
		if(nextPage < 0)
			nextPage = _pages.Count - 1;

		SyncShowPage(nextPage);
	}
	
	/// <summary>
	/// Wraps around: with 5 pages, forward from index 4 shows index 0.
	/// </summary>
	public void ForwardOnClick()
	{
		int nextPage = _currentPage + 1;
		if(nextPage > _pages.Count - 1)
			nextPage = 0;

		SyncShowPage(nextPage);
	}

	/// <summary>
	/// Before setup the arguments are captured for BeforeShow to replay. Afterwards it picks the
	/// match at zero-based numPageSkips among pages with that layout (Paylines with 1 selects the
	/// second paylines page) and makes it the start page for later shows.
	/// </summary>
	public void SetPageToLayout(PaytablePage.Layout layout, int numPageSkips)
	{
		if(!_isSetup)
		{
			_setStartPage = delegate() {
				SetPageToLayout(layout, numPageSkips);
			};
			
			return;
		}
		
		for(int i = 0; i < _pages.Count; ++i)
		{
			if(_pages[i]._currentLayout == layout)
			{
				if(numPageSkips-- == 0)
				{
					// set this is as our intro page
					_startPage = i;
					SyncShowPage(i);
					return;
				}
			}
		}
		
		ZENLANIX.Debug.LogError ("Paytable.SetPageToLayout Error: page not found");
	}

	/// <summary>
	/// Orders by descending integer value of the symbol enum; equal values compare as 0.
	/// </summary>
	private int SymbolSort(Symbol x, Symbol y)
	{
		if((int)x._value > (int)y._value)
			return -1;
		else if((int)x._value < (int)y._value)
			return 1;
		
		return 0;
	}

	/// <summary>
	/// Tokens absent from the input are left alone; each helper returns empty for configs it does
	/// not know.
	/// </summary>
	private string FormatWaysToPayText(string input)
	{
		string result = input;
		result = result.Replace("%MIN_BET%", _slotMachine._model._minBetAmount.ToString("N0"));
		result = result.Replace("%PAYLINES_LITERAL%", GetNumberOfPaylinesLiteral());
		result = result.Replace("%SPECIAL%", GetSpecialSymbolNames());
		result = result.Replace("%BASEBET%", GetBaseBet());
		return result;
	}

	/// <summary>
	/// Spells out the way count only for ways-to-pay machines with 3x5 or 4x5 reels.
	/// </summary>
	private string GetNumberOfPaylinesLiteral()
	{
		if(_slotMachine._themeConfig._use1024Paylines)
		{
			if(_slotMachine._themeConfig._reelConfigId == ReelsConfig.ReelsConfiguration.Config3x5)
				return "two hundred and forty-three";

			if(_slotMachine._themeConfig._reelConfigId == ReelsConfig.ReelsConfiguration.Config4x5)
				return "one thousand and twenty-four";
		}

		return string.Empty;
	}

	/// <summary>
	/// Base bet is 30 for 3x5 and 40 for 4x5 ways-to-pay machines, empty otherwise.
	/// </summary>
	private string GetBaseBet()
	{
		if(_slotMachine._themeConfig._use1024Paylines)
		{
			if(_slotMachine._themeConfig._reelConfigId == ReelsConfig.ReelsConfiguration.Config3x5)
				return 30.ToString();

			if(_slotMachine._themeConfig._reelConfigId == ReelsConfig.ReelsConfiguration.Config4x5)
				return 40.ToString();
		}
		
		return string.Empty;
	}

	/// <summary>
	/// Joins the uppercased names of model symbols whose value is in the list, in list order and
	/// separated by " &amp; ", e.g. "BONUS &amp; SCATTER"; every symbol with a listed value is
	/// added.
	/// </summary>
	private string GetSpecialSymbolNames()
	{
		var allSymbols = new List<Symbol>(_slotMachine._model._symbolCollectionManagerModel._symbols);
		SymbolValue[] starSymbols = new SymbolValue[]{SymbolValue.Hi_Bonus, SymbolValue.Hi_Scatter, SymbolValue.Hi_Special1, SymbolValue.Xp_Star, SymbolValue.Tournament_Symbol};
		string result = string.Empty;
		foreach(var symbolValue in starSymbols)
		{
			foreach(var symbol in allSymbols)
			{
				if(symbol._value == symbolValue)
				{
					if(result != string.Empty)
						result += " & ";

					result += symbol._name.ToUpper();
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Same joining as GetSpecialSymbolNames, limited to bonus and scatter values; used by the wild
	/// details text.
	/// </summary>
	public static string GetBonusAndScatterNames()
	{
		var allSymbols = new List<Symbol>(SlotMachine.instance._model._symbolCollectionManagerModel._symbols);
		SymbolValue[] starSymbols = new SymbolValue[]{SymbolValue.Hi_Bonus, SymbolValue.Hi_Scatter};
		string result = string.Empty;
		foreach(var symbolValue in starSymbols)
		{
			foreach(var symbol in allSymbols)
			{
				if(symbol._value == symbolValue)
				{
					if(result != string.Empty)
						result += " & ";
					
					result += symbol._name.ToUpper();
				}
			}
		}
		return result;
	}
}
