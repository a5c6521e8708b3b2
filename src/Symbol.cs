using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Per-theme symbol definition holding art, animation and paytable hints, plus static helpers that
/// classify symbol values.
/// </summary>
public class Symbol : MonoBehaviour
{
	/// <summary>
	/// Utility for use of the bonus game symbol in place of hard coded value.
	/// </summary>
	public const SymbolValue BONUS_GAME_SYMBOL = SymbolValue.Hi_Bonus;

	/// <summary>
	/// Utility for use of the free spin symbol in place of hard coded value.
	/// </summary>
	public const SymbolValue FREE_SPIN_SYMBOL = SymbolValue.Hi_Scatter;

	/// <summary>
	/// Utility for use of the EXP symbol in place of hard coded value.
	/// </summary>
	public const SymbolValue EXP_SYMBOL = SymbolValue.Xp_Star;

	/// <summary>
	/// Utility for use of the Low7 symbol in place of hard coded value.
	/// </summary>
	public const SymbolValue MAX_LOW_SYMBOL = SymbolValue.Low7;

	/// <summary>
	/// Utility for use of the Mid7 symbol in place of hard coded value.
	/// </summary>
	public const SymbolValue MAX_MID_SYMBOL = SymbolValue.Mid7;

	public const SymbolValue TOURNAMENT_SYMBOL = SymbolValue.Tournament_Symbol;

	//JACKPOT
	public const SymbolValue JACKPOT_SYMBOL = SymbolValue.Jackpot_Symbol;
	//END JACKPOT


	/// <summary>
	/// Helper for checking if a symbol is a special symbol.
	/// </summary>
	/// <returns><c>true</c>, if special symbol was ised, <c>false</c> otherwise.</returns>
	/// <param name="value">Symbol type to perform the check on</param>
	public static bool IsSpecialSymbol(SymbolValue value, bool checkSubstitutions = false)
	{
		if (checkSubstitutions)
		{
			//we want to be able to account for symbols that handle double duty for special symbols (ie. the mermaid being a substitution on
			//ghostly gambles which means it should JUST be a substitution in ghost lady).
			List<SlotMachineSpinResolverModel.SubstitutionInfo> subs = Brain.instance._slotMachineSpinResolverModel._substitutionData._symbols;
			for (int i = 0, count = subs.Count; i < count; ++i)
			{
				if (subs[i]._symbol == value)
				{
					return true;
				}
			}
		}

		if (value == SymbolValue.Hi_Bonus ||
		    value == SymbolValue.Hi_Expanding_Scatter ||
		    value == SymbolValue.Hi_Expanding_Wild ||
		    value == SymbolValue.Hi_Scatter ||
		    value == SymbolValue.Hi_Special1 ||
		    value == SymbolValue.Hi_Wild ||
		    value == SymbolValue.Jackpot_Symbol
		   )
			return true;

		return false;
	}

	/// <summary>
	/// Helper for determining a symbol is "mid tier" based on the backend's representation of these things.
	///
	/// Note: This is INCLUSIVE on begin/end:  8>= value <= 14
	/// </summary>
	/// <param name="value">Symbol ID to check</param>
	public static bool IsMidSymbol(SymbolValue value)
	{
		return ((int)value >= 8 && (int)value <= 14);
	}

	/// <summary>
	/// Helper for determining a symbol is "low tier" based on the backend's representation of these things
	/// Note: This is INCLUSIVE on begin/end:  1>= value <= 7
	/// </summary>
	/// <returns><c>true</c>, if symbol is low symbol, <c>false</c> otherwise.</returns>
	/// <param name="value">Symbol ID to check</param>
	public static bool IsLowSymbol(SymbolValue value)
	{
		return ((int)value >= 1 && (int)value <= 7);
	}

	public SymbolValue _value;

	// Do not delete this until we refactor the paylines based upon features
	// and remove all of the cool bonus special ones!!
	public tk2dSprite _sprite;
	public Sprite _art;
	public string _name;
	[Multiline]
	public string _desc;
	public tk2dSpriteAnimation _anim;
	public Shader _shaderEffectOverride;
	public SymbolWinAnimationType _winEffectOverride;
	public Texture _textureEffectOverride;
	public float _zOffset = 0;
	public float _offscreenCameraDepthOffset = 0f;

	// New animating symbols
	public SymbolAnimation _symbolAnimation;
	public SymbolAnimation _symbolStatic;
	public SymbolAnimation _expandingSymbolAnimation;
	public SymbolAnimation _replacementStaticSymbolAnimation;

	//replacement symbol animation stuff
	public bool _useReplacementSymbolAnimation;
	public int[] _reelsToUseReplacement;

	//Legacy multiple reels or high symbols support
	public tk2dSpriteAnimation _expandingAnimation;
	public tk2dSprite _expandingAnimationFrame;
	public tk2dSprite[] _tallSymbolSprites;

	//Dynamic height expanding symbols. (ie Jack or Better when part of a multi-reel scatter win)
	public SymbolAnimation[] _dynamicHeightStaticSymbols;

	public bool _stackableShortSymbol = false;
	public float _stackPositionOffset = 0;

	[Multiline]
	public string _hint = "Make everything awesome";
	public int _numAnimLoops = 3;

	public PaytableHints _paytableHints = new PaytableHints();
	public PaytableHints[] _additionalPaytableHints;

	[System.Serializable]
	public class PaytableHints
	{
		public bool _wholeScreen = false;
		public bool _isTallSymbol = false;
		public bool _isExpandingSymbol = false;
		public bool _isMidSymbol = false;
		public bool _isLowSymbol = false;
		public bool _hidden = false;

		public string _caption;
		public string _captionDetails;
		[Multiline]
		public string _bodyText;
		public bool _showPayoutsOnWholePage = false;
		public bool _duplicateInAllList = false;
		public float[] _customPayouts = null;
		public float _customPayoutOffestHeight = 0f;
		public float _customPayoutBoxHeight = 0f;
		public bool _useCustomScale = false;
		public Vector3 _customScale = Vector3.one;
		/// <summary>
		/// Copied into SymbolSpriteData as the tall symbol height.
		/// </summary>
		public int _symbolHeight = 1;
		public bool _showStacked = false;
		public int _stackedCount = 3;
		public float _stackedOffset = 135;
		public float _stackedStartOffset = 70;
		public float _stackedZOffset;
		public string _groupNameOverride = string.Empty;
	}
}
