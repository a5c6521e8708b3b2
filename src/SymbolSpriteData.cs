/*
 * Carries the runtime data for one symbol on the reels, built either from a bare value or from a
 * Symbol prefab's settings. GetAnimationPrefab prefers the animated prefab and otherwise falls
 * back to a static one, which GetCurrentStaticSymbol may swap for a replacement on listed reels.
 */
using UnityEngine;

public class SymbolSpriteData
{
	public SymbolValue _symbolValue;

	public int _reelStripPosition;

	public int _symbolWidth;
	public int _symbolHeight;

	public bool _stackableShortSymbol;
	public float _stackPositionOffset;
	public bool _useReplacementSymbolAnimation;
	public int[] _reelsToUseReplacement;

	public SymbolAnimation[] _dynamicHeightTallSymbols;

	public SymbolAnimation _symbolAnimationPrefab;
	public SymbolAnimation _symbolStaticPrefab;

	//overrides technique used in mermaid
	public bool _useCustomAnimationForSprite;

	public SymbolAnimation _expandingSymbolAnimation;
	public SymbolAnimation _replacementStaticSymbolAnimation;

	public float _zOffset;
	public float _offscreenCameraDepthOffset;
	public SymbolValue _overlaySymbol = SymbolValue.None;

	/// <summary>
	/// -1 means unset. The Symbol constructor fills _tallSymbolHeight from the paytable hint's
	/// _symbolHeight, while neither constructor sets _tallSymbolPosition.
	/// </summary>
	public int _tallSymbolPosition = -1;
	public int _tallSymbolHeight = -1;

	public SymbolSpriteData(SymbolValue value)
	{
		_symbolValue = value;
	}

	public SymbolSpriteData(Symbol symbol, bool skipSetup = false)
	{
		_symbolValue = symbol._value;

		// With skipSetup only the value is copied, so both prefabs stay null and
		// GetAnimationPrefab returns null until they are assigned.
		if (skipSetup) //don't bother setting up sprite since we're gonna use a different sprite made via SetNewSprite
		{
			return;
		}
		 
		_symbolAnimationPrefab = symbol._symbolAnimation;
		_symbolStaticPrefab = symbol._symbolStatic;
		_useCustomAnimationForSprite = true;
		// Stackable short symbols may have no animation. Any other symbol with neither prefab only
		// logs an error, and construction continues.
		if (symbol._symbolAnimation == null && symbol._symbolStatic == null && !symbol._stackableShortSymbol)
		{
			FC.Debug.LogError("No symbol animation attached to symbol:  " + symbol._value);
		}

		_dynamicHeightTallSymbols = null;
		if (symbol._dynamicHeightStaticSymbols != null && symbol._dynamicHeightStaticSymbols.Length > 0)
		{
			// Copies the elements into a new array, so later changes to the Symbol's array do not
			// reach this one.
			_dynamicHeightTallSymbols = new SymbolAnimation[symbol._dynamicHeightStaticSymbols.Length];
			for (int i = 0; i < symbol._dynamicHeightStaticSymbols.Length; ++i)
			{
				_dynamicHeightTallSymbols[i] = symbol._dynamicHeightStaticSymbols[i];
			}
		}

		_stackableShortSymbol = symbol._stackableShortSymbol;
		_stackPositionOffset = symbol._stackPositionOffset;

		if (symbol._expandingSymbolAnimation != null)
		{
			_expandingSymbolAnimation = symbol._expandingSymbolAnimation;
		}
		if (symbol._useReplacementSymbolAnimation && symbol._replacementStaticSymbolAnimation != null)
		{
			_replacementStaticSymbolAnimation = symbol._replacementStaticSymbolAnimation;
			_useReplacementSymbolAnimation = true;
			_reelsToUseReplacement = symbol._reelsToUseReplacement;
		}

		_zOffset = symbol._zOffset;
		_offscreenCameraDepthOffset = symbol._offscreenCameraDepthOffset;
		_overlaySymbol = SymbolValue.None;

		_tallSymbolHeight = symbol._paytableHints._symbolHeight;
	}

	/// <summary>
	/// A reelId of -1 means no specific reel and returns the plain static prefab. Any other id lets
	/// the replacement apply. Example: with no animated prefab and replacement reels {0,4}, reel 4
	/// gets the replacement and reel 2 the normal static prefab.
	/// </summary>
	public SymbolAnimation GetAnimationPrefab(int reelId = -1)
	{
		return _symbolAnimationPrefab != null ? _symbolAnimationPrefab : (reelId == -1 ? _symbolStaticPrefab : GetCurrentStaticSymbol(reelId));
	}

	public SymbolAnimation GetCurrentStaticSymbol(int reelId)
	{
		if (_useReplacementSymbolAnimation && _replacementStaticSymbolAnimation != null)
		{
			for (int i = 0, count = _reelsToUseReplacement.Length; i < count; ++i)
			{
				if (_reelsToUseReplacement[i] == reelId)
				{
					return _replacementStaticSymbolAnimation;
				}
			}
		}

		return _symbolStaticPrefab;
	}
}
