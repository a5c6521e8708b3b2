/*
 * Builds one page of a slot machine paytable in Unity's UI. The page holds one serializable layout
 * object per page style, each wrapping a Transform root. Awake gathers these into a list and hides
 * them. SetData then activates only the layout whose _layout matches the requested style and
 * passes it an untyped argument array. Each layout checks the array's length and types,
 * instantiates PaytableSymbol or PaytablePayline prefabs under its roots and fills text boxes.
 * SetCaption should follow SetData, since it forwards only to the layout made current there. The
 * static helpers build body and subcaption text from symbol hints and machine state.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PaytablePage : MonoBehaviour
{
	public enum Layout
	{
		None = 0,
		Symbols,
		TallSymbols,
		TallSymbolAndSymbols,
		SymbolWithDescription,
		TallSymbolWithDescription,
		ExpandingSymbol,
		Paylines,
		Paylines1024,
		TallSymbolsFull,
		CustomPage,
		Tournament,
		ProgressiveTournament,
		GroupSymbols,
		MultipleSymbolsWithDescription,
		GroupSymbolsHorizontal,

		END_ENUM,
	}
	
	/// <summary>
	/// Base for every page style: _t is the object the page shows or hides, and _layout is the
	/// value SetData matches against. Both virtual methods do nothing here, so a style that does
	/// not override SetCaption ignores captions.
	/// </summary>
	[Serializable]
	public class BaseLayout
	{
		public Layout _layout;
		public Transform _t;
		
		public virtual void SetData(PaytablePage page, params object[] data) {}
		public virtual void SetCaption(string caption, string details = "") {}
	}

	[Serializable]
	public class LayoutSymbols : BaseLayout
	{
		public Transform _root;
		public TextBoxProxy _caption;
		
		/// <summary>
		/// Expects exactly two arguments, a List&lt;Symbol&gt; and a PaytableSymbol prefab; a wrong
		/// count or type logs an error and adds nothing. Each symbol except the high wild gets its
		/// own prefab instance under _root, in list order, so an empty list leaves the root empty.
		/// </summary>
		public override void SetData(PaytablePage page, params object[] data)
		{
			if(data == null || data.Length != 2)
			{
				FC.Debug.LogError("Wrong arguments.");
				return;
			}
			
			List<Symbol> list = data[0] as List<Symbol>;
			PaytableSymbol prefab = data[1] as PaytableSymbol;
			
			if(list == null || prefab == null)
			{
				FC.Debug.LogError("Wrong argument type.");
				return;
			}
			
			foreach(Symbol symbol in list)
			{
				// don't process wild
				if(symbol._value == SymbolValue.Hi_Wild)
				{
					continue;
				}
				
				PaytableSymbol newItem = GameObject.Instantiate(prefab) as PaytableSymbol;
				// Scale and position are reset after parenting so every item starts from the same
				// scale and origin, whatever values the prefab was saved with.
				newItem.transform.SetParent(_root, false);
				newItem.transform.localScale = Vector3.one;
				newItem.transform.localPosition = Vector3.zero;

				newItem.LoadSymbol(symbol, true, false, true, false, false, null);
			
			}
		}
		
		/// <summary>
		/// Only the details text is shown; the caption argument is ignored, here and in the other
		/// layouts' overrides.
		/// </summary>
		public override void SetCaption(string caption, string details = "")
		{
			if(_caption != null)
			{
				_caption.text = details;
			}		
		}
	}

	[Serializable]
	public class LayoutSymbolsGroup : BaseLayout
	{
		public Transform _root;
		public Transform _groupRoot;
		public TextBoxProxy _caption;
		
		/// <summary>
		/// Expects three arguments: the symbol list, the prefab and a PayoutTable.Entry for the
		/// group. Non-wild symbols are listed under _root as in LayoutSymbols, then one extra item
		/// under _groupRoot shows the group's payouts.
		/// </summary>
		public override void SetData(PaytablePage page, params object[] data)
		{
			if(data == null || data.Length != 3)
			{
				FC.Debug.LogError("Wrong arguments.");
				return;
			}
			
			List<Symbol> list = data[0] as List<Symbol>;
			PaytableSymbol prefab = data[1] as PaytableSymbol;
			PayoutTable.Entry group = data[2] as PayoutTable.Entry;
			
			if(list == null || prefab == null || group == null)
			{
				FC.Debug.LogError("Wrong argument type.");
				return;
			}
			
			// append symbols

			string symbolTextOverride = string.Empty;
			foreach(Symbol symbol in list)
			{
				// don't process wild
				if (symbol._value == SymbolValue.Hi_Wild)
				{
					continue;
				}
                PaytableSymbol newItem = GameObject.Instantiate(prefab) as PaytableSymbol;
				newItem.transform.SetParent(_root, false);
				newItem.transform.localScale = Vector3.one;
				newItem.transform.localPosition = Vector3.zero;

                newItem.LoadSymbol(symbol, true, false, true, false, false, null);

				// overrite symbol text?
				if(!string.IsNullOrEmpty(symbol._paytableHints._groupNameOverride))
				{
					symbolTextOverride = symbol._paytableHints._groupNameOverride;
				}
				
			}
		
			// append group payouts
			PaytableSymbol newGroupItem = GameObject.Instantiate(prefab) as PaytableSymbol;
			newGroupItem.transform.SetParent(_groupRoot, false);
			newGroupItem.transform.localScale = Vector3.one;
			newGroupItem.transform.localPosition = Vector3.zero;
			// The group item receives the full list, wild included, because the wild filter above
			// applies only to the per-symbol items.
			newGroupItem.LoadGroup(group, true, false, true, false, false, list, symbolTextOverride);
		}

		public override void SetCaption(string caption, string details = "")
		{
			if(_caption != null)
			{
				_caption.text = details;
			}		
		}
	}
	
	[Serializable]
	public class LayoutCustomPage : BaseLayout
	{
		public Transform _root;
		public UnityEngine.UI.Image _image;
		public UnityEngine.UI.Button _closeButton;
		
		/// <summary>
		/// Expects one Paytable.CustomPageInfo and shows its sprite. The close button is wired to
		/// the page's Paytable, which the page stores before calling this method; each call adds
		/// another listener to the button.
		/// </summary>
		public override void SetData(PaytablePage page, params object[] data)
		{
			if(data == null || data.Length != 1)
			{
				FC.Debug.LogError("Wrong arguments.");
				return;
			}
			
			Paytable.CustomPageInfo customPageInfo = data[0] as Paytable.CustomPageInfo;
			
			if(customPageInfo == null)
			{
				FC.Debug.LogError("Wrong argument type.");
				return;
			}

			if (_closeButton != null)
			{
				_closeButton.onClick.AddListener(page._paytable.CloseButtonOnClick);
			}
			
			SetImage(customPageInfo._sprite);
		}
		
		/// <summary>
		/// Does nothing when no Image is assigned.
		/// </summary>
		public void SetImage(Sprite sprite)
		{
			if(_image != null)
			{
				_image.sprite = sprite;
			}
		}
	}
	
	[Serializable]
	public class LayoutTallSymbols : BaseLayout
	{
		public Transform _root;
		public TextBoxProxy _caption;
		
		/// <summary>
		/// Takes the same two arguments as LayoutSymbols, but every symbol is listed, wild
		/// included.
		/// </summary>
		public override void SetData(PaytablePage page, params object[] data)
		{
			if(data == null || data.Length != 2)
			{
				FC.Debug.LogError("Wrong arguments.");
				return;
			}
			
			List<Symbol> list = data[0] as List<Symbol>;
			PaytableSymbol prefab = data[1] as PaytableSymbol;
			
			if(list == null || prefab == null)
			{
				FC.Debug.LogError("Wrong argument type.");
				return;
			}
			
			foreach(Symbol symbol in list)
			{
                PaytableSymbol newItem = GameObject.Instantiate(prefab) as PaytableSymbol;
				newItem.transform.SetParent(_root, false);
				newItem.transform.localScale = Vector3.one;
				newItem.transform.localPosition = Vector3.zero;
				newItem.LoadSymbol(symbol, true, false, true, false, false, null);
			}
		}
		
		public override void SetCaption(string caption, string details = "")
		{
			if(_caption != null)
			{
				_caption.text = details;
			}		
		}
	}
	
	[Serializable]
	public class LayoutTallSymbolAndSymbols : BaseLayout
	{
		public Transform _root;
		
		/// <summary>
		/// Checks only the argument count; no items are created for this style.
		/// </summary>
		public override void SetData(PaytablePage page, params object[] data)
		{
			if(data == null || data.Length != 2)
			{
				FC.Debug.LogError("Wrong arguments.");
				return;
			}
		}
	}
	
	[Serializable]
	public class LayoutSymbolWithDescription : BaseLayout
	{
		public Transform _root;
		public Transform _pos;
		public TextBoxProxy _caption;
		public TextBoxProxy _text;
		
		/// <summary>
		/// Expects a Symbol, a prefab and that symbol's PaytableHints. Builds one item, decides
		/// whether it should show payouts, then fills the body text and a subcaption that is hidden
		/// when empty.
		/// </summary>
		public override void SetData(PaytablePage page, params object[] data)
		{
			if(data == null || data.Length != 3)
			{
				FC.Debug.LogError("Wrong arguments.");
				return;
			}
			
			Symbol symbol = data[0] as Symbol;
			PaytableSymbol prefab = data[1] as PaytableSymbol;
			Symbol.PaytableHints hints = data[2] as Symbol.PaytableHints;
			
			if(symbol == null || prefab == null)
			{
				FC.Debug.LogError("Wrong argument type.");
				return;
			}
			
			PaytableSymbol newItem = GameObject.Instantiate(prefab) as PaytableSymbol;
			newItem.transform.SetParent(_root, false);
			newItem.transform.localScale = Vector3.one;
			newItem.transform.localPosition = Vector3.zero;
			
			// Payouts start on for ordinary symbols and off for special ones, and each check below
			// can only turn them on. For example, a scatter with no table entry and no custom
			// payouts still shows payouts when the machine has a CustomScatterPayout mechanic.
			bool hasPayout = Symbol.IsSpecialSymbol(symbol._value) == false;
			
			// check if there's any custom payouts for this symbol
			if(hints._customPayouts != null && hints._customPayouts.Length > 0)
			{
				hasPayout = true;
			}

			// check if there's any payout for this symbol						       
			if(SlotMachine.instance._model._spinResolver._payoutTable.ContainsPayout(symbol._value) == true)
			{
				hasPayout = true;
			}

			if (symbol._value == SymbolValue.Hi_Scatter)
			{
				var customScatterPayout = SlotMachine.instance._model.GetCustomMechanics<CustomScatterPayout>();
				if(customScatterPayout != null)
				{
					hasPayout = true;
				}	
			}

			// hasPayout is passed in two argument positions, so both switch together.
			newItem.LoadSymbol(symbol, false, false, hasPayout, true, hasPayout, null);

			if(_text != null)
			{
				_text.text = GenerateBodyText(symbol, hints);
            }

			if (_caption != null)
			{
				string subcaptionText = PaytablePage.GenerateSubcaptionText(hints);
				// An empty subcaption hides the caption object instead of showing a blank line.
				if(subcaptionText != string.Empty)
				{
					_caption.gameObject.SetActive(true);
					_caption.text = subcaptionText;
				}
				else
				{ 
					_caption.gameObject.SetActive(false);
				}

			}
		}
	}

	[Serializable]
	public class LayoutTallSymbolWithDescription : BaseLayout
	{
		public Transform _root;
		public Transform _pos;
		public TextBoxProxy _caption;
		public TextBoxProxy _text;
		
		/// <summary>
		/// Expects a Symbol and a prefab. The body text is the symbol's own description, taken
		/// without hints or payout checks.
		/// </summary>
		public override void SetData(PaytablePage page, params object[] data)
		{
			if(data == null || data.Length != 2)
			{
				FC.Debug.LogError("Wrong arguments.");
				return;
			}
			
			Symbol symbol = data[0] as Symbol;
			PaytableSymbol prefab = data[1] as PaytableSymbol;
			
			if(symbol == null || prefab == null)
			{
				FC.Debug.LogError("Wrong argument type.");
				return;
			}
			
			PaytableSymbol newItem = GameObject.Instantiate(prefab) as PaytableSymbol;
			newItem.transform.SetParent(_root, false);
			newItem.transform.localScale = Vector3.one;
			newItem.transform.localPosition = Vector3.zero;
			newItem.LoadSymbol(symbol, false, false, false, false, false, null);
			_text.text = symbol._desc;
		}
		
		public override void SetCaption(string caption, string details = "")
		{
			if(_caption != null)
			{
				_caption.text = details;
			}		
		}
	}
	
	[Serializable]
	public class LayoutExpandingSymbol : BaseLayout
	{
		public Transform _rootExpanded;
		public Transform _rootNormal;
		public TextBoxProxy _text;
		public TextBoxProxy _caption;
		
		/// <summary>
		/// Shows the same symbol twice, once in expanded form under _rootExpanded and once normally
		/// under _rootNormal, then fills the body text from the symbol's own hints. Payouts appear
		/// only for symbols that are not special.
		/// </summary>
		public override void SetData(PaytablePage page, params object[] data)
		{
			if(data == null || data.Length != 2)
			{
				FC.Debug.LogError("Wrong arguments.");
				return;
			}
			
			Symbol symbol = data[0] as Symbol;
			PaytableSymbol prefab = data[1] as PaytableSymbol;
			
			if(symbol == null || prefab == null)
			{
				FC.Debug.LogError("Wrong argument type.");
				return;
			}
			
			bool hasPayout = Symbol.IsSpecialSymbol(symbol._value) == false;
			
			// expanded
			PaytableSymbol newItemExpanded = GameObject.Instantiate(prefab) as PaytableSymbol;
			RectTransform rectExpanded = newItemExpanded.transform as RectTransform;
			rectExpanded.SetParent(_rootExpanded, false);
			rectExpanded.localScale = Vector3.one;
			rectExpanded.localPosition = Vector3.zero;
			// A zero sizeDelta makes the item's size equal to the span of its anchors, so with
			// stretched anchors it fills its root.
			rectExpanded.sizeDelta = Vector2.zero;
			newItemExpanded.LoadSymbol(symbol, false, true, hasPayout, false, false, null);
			
			// normal
			PaytableSymbol newItemNormal = GameObject.Instantiate(prefab) as PaytableSymbol;
			RectTransform rectNormal = newItemNormal.transform as RectTransform;
			rectNormal.SetParent(_rootNormal, false);
			rectNormal.localScale = Vector3.one;
			rectNormal.localPosition = Vector3.zero;
			rectNormal.sizeDelta = Vector2.zero;
			newItemNormal.LoadSymbol(symbol, false, false, hasPayout, true, false, null);
			
			_text.text = GenerateBodyText(symbol, symbol._paytableHints);
		}

		public override void SetCaption(string caption, string details = "")
		{
			if(_caption != null)
			{
				_caption.text = details;
			}
		}
	}
	
	[Serializable]
	public class LayoutPaylines : BaseLayout
	{
		public Transform _root;
		public TextBoxProxy _caption;
		public Color[] _colors;
		
		/// <summary>
		/// Expects four arguments: a list of line positions, the zero-based number of the first
		/// line, the reel configuration as an int, and a PaytablePayline prefab. Lines are numbered
		/// from selected + 1, and their color cycles through six slots.
		/// </summary>
		public override void SetData(PaytablePage page, params object[] data)
		{
			if(data == null || data.Length != 4)
			{
				FC.Debug.LogError("Wrong arguments.");
				return;
			}
			
			List<int[]> list = data[0] as List<int[]>;
			int selected = (int)data[1];
			ReelsConfig.ReelsConfiguration reelsConfig = (ReelsConfig.ReelsConfiguration)((int)data[2]);
			PaytablePayline prefab = data[3] as PaytablePayline;
			
			if(list == null || prefab == null)
			{
				FC.Debug.LogError("Wrong argument type.");
				return;
			}
			
			for(int i = 0; i < list.Count; ++i)
			{
				int[] pos = list[i];
			
				// The color slot follows the running line number, not the loop index. With
				// selected = 7, the first line is labelled 8 and uses slot 1; if _colors has fewer
				// entries than the slot number, the first color is used instead.
				int colorIndex = selected % 6;
				
				PaytablePayline line = GameObject.Instantiate(prefab) as PaytablePayline;
				
				Color color = (colorIndex < _colors.Length) ? _colors[colorIndex] : _colors[0];
				
				line.Set(selected + 1, reelsConfig, pos, color);
				
				// The line's cached _t is set in its Awake, which Unity runs during Instantiate
				// for an active prefab, so it is available here.
				line._t.SetParent(_root, false);
				line._t.localScale = Vector3.one;
				selected = selected + 1;
			}
		}

		public override void SetCaption(string caption, string details = "")
		{
			if(_caption != null)
			{
				_caption.text = details;
			}
		}
	}

	[Serializable]
	public class LayoutPaylines1024 : BaseLayout
	{
		public Transform _root;
		public TextBoxProxy _caption;
		public TextBoxProxy _text;
		
		/// <summary>
		/// Expects a single string, which becomes the page text unchanged.
		/// </summary>
		public override void SetData(PaytablePage page, params object[] data)
		{
			if(data == null || data.Length != 1)
			{
				FC.Debug.LogError("Wrong arguments.");
				return;
			}
			
			string list = data[0] as string;
			
			if(list == null)
			{
				FC.Debug.LogError("Wrong argument type.");
				return;
			}
			
			_text.text = list;
		}

		public override void SetCaption(string caption, string details = "")
		{
			if(_caption != null)
			{
				_caption.text = details;
			}
		}
	}

	[Serializable]
	public class LayoutTournament : BaseLayout
    {
		public TextBoxProxy jackPotValue;
		public TextBoxProxy betDetails;
		public TextBoxProxy betLevel;
		
		/// <summary>
		/// Ignores its arguments and reads the prize pool, minimum bet and lock level straight from
		/// TournamentDataManager. N0 formats with group separators and no decimals, so 1500000
		/// shows as 1,500,000 in an English culture.
		/// </summary>
		public override void SetData(PaytablePage page, params object[] data)
		{
			jackPotValue.text = TournamentDataManager._data.prizePool.ToString("N0");
			betDetails.text = string.Format("Bet {0} or higher to gain BONUS diamonds.", TournamentDataManager.instance.GetMinBetAmount().ToString("N0"));
			betLevel.text = string.Format("Must be level {0} to join.", TournamentDataManager._data.GetLockLevel());
        }
    }

	[Serializable]
	public class LayoutProgressiveTournament : BaseLayout
	{
		public TextBoxProxy jackPotValue;
		public TextBoxProxy betDetails;
		public TextBoxProxy betAnte;
		
		/// <summary>
		/// Optional animated display; without it, the jackpot is written to jackPotValue as plain
		/// text.
		/// </summary>
		public JackpotCounter counter;
		
		/// <summary>
		/// Jackpot amount at the previous poll, so UpdateCor can add only the growth since then.
		/// </summary>
		double _lastCounterAmount;
		
		PaytablePage _page;
		/// <summary>
		/// Handle of the running poll coroutine, kept so a restart can stop the old one first.
		/// </summary>
		IEnumerator _updateCor;
		
		/// <summary>
		/// Stores the page because the coroutine must run on a MonoBehaviour. Subscribes to the
		/// page's enable event so the jackpot is resynced whenever the page is shown again.
		/// </summary>
		public override void SetData(PaytablePage page, params object[] data)
		{
     		_page = page;

			_page.OnEnableEvent += PageOnEnable;

			SetJackpotValue();

		    double minBet = TournamentDataManager.instance.GetMinBetAmount();
			// The displayed threshold includes the ante on the minimum bet: a minimum of 100 with
			// an ante amount of 10 is shown as 110.
			minBet += TournamentDataManager.instance.GetBetAnteAmount(minBet, true);
			
			betDetails.text = string.Format("Bet {0} or higher to be eligible to win the progressive jackpot.", minBet.ToString("N0"));
			
			float betAnteValue = TournamentDataManager._data.betAnte;
			// P0 shows the ante fraction as a whole percent, so 0.25 reads as 25%; a zero ante
			// leaves the line empty.
			betAnte.text = (betAnteValue > 0) ? string.Format("{0} Ante Bet applied to all valid bets.\nWins are not multiplied by Ante Bet.", betAnteValue.ToString("P0")) : string.Empty;
		}
		
		private void SetJackpotValue()
		{
			double spinIncomeAmount = JackpotCounterManager.instance.GetCounterShowAmount(TournamentDataManager._data.key);
			_lastCounterAmount = spinIncomeAmount;
		
			// check if we have a counter
			if(counter != null)
			{
				// The counter is snapped to the current amount before polling starts. Stopping any
				// previous coroutine keeps a single poll loop adding deltas.
				counter.SetAmount(spinIncomeAmount, 0);
				if(_updateCor != null) 
				{
					_page.StopCoroutine(_updateCor);
				}
				_updateCor = UpdateCor();
				_page.StartCoroutine(_updateCor);
			}
			else
			{
				// no counter, legacy
				string currency = GameSettings.instance._isLights ? "$" : string.Empty;
				jackPotValue.text = currency + spinIncomeAmount.ToString("N0");
			}
		}
		
		/// <summary>
		/// Runs until stopped, polling every two seconds.
		/// </summary>
		private IEnumerator UpdateCor()
		{
			while(true)
			{
				double curAmount = JackpotCounterManager.instance.GetCounterShowAmount(TournamentDataManager._data.key);
				// _lastCounterAmount is updated every tick, so each tick adds only the growth
				// since the previous tick.
				double delta = curAmount - _lastCounterAmount;
				_lastCounterAmount = curAmount;
   
				if(counter != null)
				{
					counter.AddToCounter(delta, 2);
				}
				
				yield return new WaitForSeconds(2f);  
			}
 		}
		
		/// <summary>
		/// Restarts the poll through OnEnableEvent, because coroutines started on the page stop
		/// when its GameObject is deactivated.
		/// </summary>
		private void PageOnEnable()
		{
			SetJackpotValue();
		}
    }	
	
	[Serializable]
	public class LayoutMultipleSymbolsWithDescription : BaseLayout
	{
		public UnityEngine.UI.VerticalLayoutGroup _symbolsRoot;
		public TextBoxProxy _caption;
		public TextBoxProxy _text;
		public RectTransform _textPanel;
		public RectTransform _symbolPanel;

		public float _groupLayoutTextWidth;
		public float _groupLayoutTextPosX;
		public float _groupLayoutSymbolPanelWidth;
		
		/// <summary>
		/// Expects four arguments: a non-empty symbol list, a prefab, a
		/// MultiSymbolPaytablePageConfig and a PayoutTable.Entry. Builds one item per symbol in a
		/// vertical group and, when configured, adds a group payout item and resizes the panels for
		/// it. It then applies the config's spacing, padding, body text and subcaption.
		/// </summary>
		public override void SetData(PaytablePage page, params object[] data)
		{
			if(data == null || data.Length != 4)
			{
				FC.Debug.LogError("Wrong arguments.");
				return;
			}

			List<Symbol> symbolList = data[0] as List<Symbol>;
			PaytableSymbol paytableSymbolPrefab = data[1] as PaytableSymbol;
			MultiSymbolPaytablePageConfig pageConfig = data[2] as MultiSymbolPaytablePageConfig;
			PayoutTable.Entry group = data[3] as PayoutTable.Entry;
			
			if (symbolList == null || symbolList.Count == 0 || paytableSymbolPrefab == null)
			{
				FC.Debug.LogError("Wrong argument type.");
				return;
			}

			int symbolCount = symbolList.Count;

			for (int i = 0; i < symbolCount; i++)
			{
                PaytableSymbol newItem = GameObject.Instantiate(paytableSymbolPrefab) as PaytableSymbol;
				newItem.transform.SetParent(_symbolsRoot.transform, false);
				newItem.transform.localScale = Vector3.one;
				newItem.transform.localPosition = Vector3.zero;

				// When the config has custom payouts, only the last symbol is loaded with that
				// array. The other symbols get the group-payout or plain argument set, depending
				// on _showGroupPayouts.
				if (pageConfig._paytableInfoForMultiSymbolPage._customPayouts.Length > 0 &&	i == symbolCount - 1)
				{
					newItem.LoadSymbol(symbolList[i], false, false, true, true, true, pageConfig._paytableInfoForMultiSymbolPage._customPayouts);
				}
				else if (pageConfig._showGroupPayouts)
				{
					newItem.LoadSymbol(symbolList[i], false, false, true, true, false);
				}
				else
				{
					newItem.LoadSymbol(symbolList[i], false, false, false, true);
				}
			}
			if (pageConfig._showGroupPayouts)
			{
				PaytableSymbol newGroupItem = GameObject.Instantiate(paytableSymbolPrefab) as PaytableSymbol;
				newGroupItem.transform.SetParent(_symbolsRoot.transform, false);
				newGroupItem.transform.localScale = Vector3.one;
				newGroupItem.transform.localPosition = Vector3.zero;
				newGroupItem.LoadGroup(group, false, false, true, false, false, null, string.Empty);


				// With a group item, the panel widths and text position switch to the inspector
				// values for that arrangement; without one, they keep their scene values.
				_symbolPanel.sizeDelta = new Vector2(_groupLayoutSymbolPanelWidth, _symbolPanel.sizeDelta.y);
				_textPanel.anchoredPosition = new Vector2(_groupLayoutTextPosX, _textPanel.anchoredPosition.y);
				_textPanel.sizeDelta = new Vector2(_groupLayoutTextWidth, _textPanel.sizeDelta.y);
			}
			
			_symbolsRoot.spacing = pageConfig._customSymbolSpacingOnMultiSymbolPage;
			_symbolsRoot.padding.top = pageConfig._customTopPaddingOnMultiSymbolPage;

			if(_text != null)
			{
				// Body and subcaption text use the first symbol with the page config's hints, not
				// each symbol's own hints.
				_text.text = PaytablePage.GenerateBodyText(symbolList[0], pageConfig._paytableInfoForMultiSymbolPage);
			}

			if (_caption != null)
			{
				string subcaptionText = PaytablePage.GenerateSubcaptionText(pageConfig._paytableInfoForMultiSymbolPage);
				if(subcaptionText != string.Empty)
				{
					_caption.gameObject.SetActive(true);
					_caption.text = subcaptionText;
				}
				else
				{ 
					_caption.gameObject.SetActive(false);
				}

			}
		}
	}
	
	/// <summary>
	/// Style last activated by SetData; it stays None until a matching layout is found.
	/// </summary>
	public Layout _currentLayout = Layout.None;
	[HideInInspector]
	public string _captionText = string.Empty;
	[HideInInspector]
	public string _detailsText = string.Empty;
	/// <summary>
	/// Layout object last activated; SetCaption forwards to it and does nothing while it is null.
	/// </summary>
	public BaseLayout _currentLayoutGO = null;
	
	public TextBoxProxy _caption;
	public TextBoxProxy _details;
	public Paytable _paytable {get; private set;}

	public LayoutSymbols _layoutSymbols;
	public LayoutTallSymbols _layoutTallSymbols;
	/// <summary>
	/// Shares its class with _layoutTallSymbols; the two differ only by their _layout value and
	/// scene objects.
	/// </summary>
	public LayoutTallSymbols _layoutTallSymbolsFull;
	public LayoutTallSymbolAndSymbols _layoutTallSymbolAndSymbols;
	public LayoutSymbolWithDescription _layoutSymbolWithDescription;
	public LayoutTallSymbolWithDescription _layoutTallSymbolWithDescription;
	public LayoutExpandingSymbol _layoutExpandingSymbol;
	public LayoutSymbolsGroup _layoutSymbolsGroup;
	/// <summary>
	/// Shares its class with _layoutSymbolsGroup and differs only by its _layout value and scene
	/// objects.
	/// </summary>
	public LayoutSymbolsGroup _layoutSymbolsGroupHorizontal;
	public LayoutPaylines _layoutPaylines;
	public LayoutPaylines1024 _layoutPaylines1024;
	public LayoutCustomPage _layoutCustomPage;
	public LayoutTournament _layoutTournament;
	public LayoutProgressiveTournament _layoutProgressiveTournament;
	public LayoutMultipleSymbolsWithDescription _layoutMultipleSymbolsWithDescription;
	
	[HideInInspector]
	public Transform _t;
	
	/// <summary>
	/// Filled once in Awake. SetData searches only this list, so a layout field not added there can
	/// never be shown.
	/// </summary>
	List<BaseLayout> _layouts = new List<BaseLayout>();
	
	/// <summary>
	/// Raised from OnEnable; the progressive tournament layout subscribes to it.
	/// </summary>
	public Action OnEnableEvent;

	
	/// <summary>
	/// Hides every layout with an assigned root, so nothing shows until SetData picks one. A layout
	/// with no _t stays in the list but is skipped everywhere.
	/// </summary>
	void Awake() 
	{
 		_t = transform;
		
		_layouts.Add(_layoutSymbols);
		_layouts.Add(_layoutTallSymbols);
		_layouts.Add(_layoutTallSymbolsFull);
		_layouts.Add(_layoutTallSymbolAndSymbols);
		_layouts.Add(_layoutSymbolWithDescription);
		_layouts.Add(_layoutTallSymbolWithDescription);
		_layouts.Add(_layoutExpandingSymbol);
		_layouts.Add(_layoutSymbolsGroup);
		_layouts.Add(_layoutSymbolsGroupHorizontal);
		_layouts.Add(_layoutPaylines);
		_layouts.Add(_layoutPaylines1024);
		_layouts.Add(_layoutCustomPage);
		_layouts.Add(_layoutTournament);
		_layouts.Add(_layoutProgressiveTournament);
		_layouts.Add(_layoutMultipleSymbolsWithDescription);
        
		foreach(BaseLayout layout in _layouts)
		{
			if(layout._t == null)
			{
				continue;
			}
			
			layout._t.gameObject.SetActive(false);
		}
	}
	
	void OnEnable()
	{
		if (OnEnableEvent != null)
		{
			OnEnableEvent();
		}
	}
	
	/// <summary>
	/// Activates each layout whose _layout equals the requested style, hides the rest and passes
	/// the argument array through unchanged. If two layouts share a style, both are shown and the
	/// later one in list order becomes current. If none match, all are hidden and the current
	/// layout is left as it was.
	/// </summary>
	public void SetData(Paytable paytable, Layout layout, params object[] data)
	{
		_paytable = paytable;
 
		foreach(BaseLayout item in _layouts)
		{
			if(item._t == null)
			{
				continue;
			}
			
			if(item._layout == layout)
			{
				item._t.gameObject.SetActive(true);
				item.SetData(this, data);
				
				_currentLayout = layout;
				_currentLayoutGO = item;
			}
			else
			{
				item._t.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Stores the texts and forwards them to the current layout; if called before SetData, they are
	/// only stored.
	/// </summary>
	public void SetCaption(string caption, string details = "")
	{
 		_captionText = caption;
		_detailsText = details;
		
		if(_currentLayoutGO != null)
		{
			_currentLayoutGO.SetCaption(caption, details);
		}
	}
	
	/// <summary>
	/// Returns the hint's body text when it is set. Otherwise it builds text by symbol kind:
	/// scatter describes free spins, wild describes substitution, bonus describes the bonus game,
	/// and any other symbol uses its description. A null _bodyText is not equal to the empty
	/// string, so it is returned as null.
	/// </summary>
	public static string GenerateBodyText(Symbol symbol, Symbol.PaytableHints hints)
	{
		SlotMachine machine = SlotMachine.instance;
		
		string text = string.Empty;
		
		// check if there's any special text for the symbol
		if(hints._bodyText != string.Empty)
		{
			return hints._bodyText;
		}
		
		switch(symbol._value)
		{
			case SymbolValue.Hi_Scatter:
				
				text += string.Format("3+ {0} awards {1} FREE SPINS. \n", symbol._name.ToUpper(), Paytable.GetFreeSpinsAmount());
				
				// The expanding-wild sentence is added only when the machine runs the
				// ExpandingSymbols mechanic.
				ExpandingSymbols expandingSymbols = machine._model.GetCustomMechanics<ExpandingSymbols>();
				if(expandingSymbols != null)
				{
					text += string.Format("WILD SYMBOL always EXPANDS during FREE SPINS!\n");	
				}
				
				text += "FREE SPINS may be retriggered. \nFREE SPINS are played at the same Bet Size which triggered the FREE SPINS.";
				break;
			case SymbolValue.Hi_Wild:
				
				// Names of the symbols a wild does not replace, inserted into each sentence of the
				// wild text.
				string names = Paytable.GetBonusAndScatterNames();
				
 				ExpandingSymbols expandingSymbols2 = machine._model.GetCustomMechanics<ExpandingSymbols>();
				if (expandingSymbols2 != null)
				{
					text += string.Format("This is an EXPANDING WILD symbol.\nHas a chance to EXPAND and turn ALL SYMBOLS on its reel WILD!\nSubstitutes for ALL symbols except {0}. ", names);
				}
				else
				{
					text += string.Format("This is a WILD symbol.\nSubstitutes for ALL symbols except {0}.\nDoes not substitute for {0} to complete winning {0} combinations or activate the FREE SPINS & BONUS GAMES.", names);
				}
				

				break;
			case SymbolValue.Hi_Bonus:
				
				// Pachinko and OldBonus machines share the Pachinko text; every other bonus type
				// gets the reveal-coins text with the bonus game's name.
				if (machine._themeConfig._bonusGameType == SlotMachineBonusGameType.Pachinko ||
				    machine._themeConfig._bonusGameType == SlotMachineBonusGameType.OldBonus)
				{
					text += string.Format("3+ {0} awards the PACHINKO BONUS.\nLand each PACHINKO BALL in a BASKET to WIN the corresponding PRIZE!\nWatch out for pegs and other objects which may throw your Pachinko Ball off course.", symbol._name.ToUpper());
				}
				else
				{
					text += string.Format("3+ {0} awards the {1} BONUS GAME.\n", symbol._name.ToUpper(),  Paytable.GetBonusGameName()); 
					
					text += "TOUCH to reveal COINS and WIN!\n Revealing a SPECIAL PRIZE awards ALL currently hidden COIN PRIZES!\nRevealing something BAD ends the BONUS.\nTotal Bonus Prize is the sum of ALL revealed COINS.";
				}
				
				break;
			default:
				text += symbol._desc;
				break;
		}
		
		return text;
	}
	
	/// <summary>
	/// The subcaption comes straight from the hints; callers hide the caption when it is empty.
	/// </summary>
	public static string GenerateSubcaptionText(Symbol.PaytableHints hints)
	{
		return hints._captionDetails;
	}
}
