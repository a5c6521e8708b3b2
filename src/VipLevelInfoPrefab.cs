/*
 * Fills one VIP level row from the model: crown sprite, level name and multiplier texts. The
 * revamp layout writes the values and then wraps them in TextMeshPro colour tags: the current
 * level gets a level colour or a highlight background, and higher levels get a separate hex when
 * one is set. The older layout writes plain values, shows Yes or No for VIP support, and captions
 * and highlights the current and next levels. Both layouts widen the layout element in proportion
 * to the level.
 */
using UnityEngine;
using UnityEngine.UI;

public class VipLevelInfoPrefab : MonoBehaviour
{
	public Image _crownImage;
	public TextBoxProxy _levelNameText;
	public TextBoxProxy _coinPackageMultiplierText;
	public TextBoxProxy _dailyGiftMultiplierText;
	public TextBoxProxy _vipPointMultiplierText;
	public TextBoxProxy _xpPointMultiplierText;
	public TextBoxProxy _bonusKeysUnlockedText;
	public TextBoxProxy _vipSupportText;
	public TextBoxProxy _currentOrNextVipLevelText;
	public GameObject _currentVipLevelBackground;
	public GameObject _nextVipLevelBackground;
	public bool _colorizeVIPLevel = true;

	public bool _revampLayout;
	public Image _bgColor;
	public string _hexValueForCurrentLevelText;
	public string _hexValueForNextLevelsText;
	public LayoutElement _layoutElement;
	public float _widthDiff;
	
	public void SetVipLevelInfoPrefab(VipManagerModel model, Sprite crownSprite, int level)
	{
		_crownImage.sprite = crownSprite;

		// In the revamp layout, a coin package multiplier of 0.25 shows as "+25%", and the other
		// multipliers show as, for example, "2X".
		if (_revampLayout)
		{
			// Update the text.
			_coinPackageMultiplierText.text = "+" + 100.0f * model.GetCoinPackageMultiplierForVipLevel(level) + "%";
			_vipPointMultiplierText.text = model.GetVipPointMultiplierForVipLevel(level) + "X";
			_dailyGiftMultiplierText.text = model.GetDailyGiftMultiplierForVipLevel(level) + "X";

			// The XP and bonus key texts are optional in this layout and are skipped when
			// unassigned.
			if (_xpPointMultiplierText != null)
			{
				_xpPointMultiplierText.text = model.GetXpMultiplierForVipLevel(level) + "X";
			}
			if (_bonusKeysUnlockedText != null)
			{
				_bonusKeysUnlockedText.text = model.GetBonusKeysForVipLevel(level).ToString();
			}

			// Add colors to vip level info text
			Color levelColor = VipManagerView.instance.GetColorForLevel(level);
			string hexValueForLevelColor = VipManagerView.instance.GetTextColorHexForLevel(level);
			
			// Default tint for the current level's values; the classic non-lights branch replaces
			// it with the level colour plus a suffix.
			string hexValueForColor = _hexValueForCurrentLevelText;
			if (level == model.GetCurrentLevel())
			{
				// Lights or non-classic games show the current-level background object; classic
				// games instead tint the background image with the level colour.
				if (GameSettings.instance._isLights || !GameSettings.instance._isClassic)
				{
					_currentVipLevelBackground.gameObject.SetActive(true);
				}
				else
				{
					//This is to make the colour of the back ground the same color as the level name. BUT with half transparency
					hexValueForLevelColor += "DC";
					hexValueForColor = hexValueForLevelColor;
					_bgColor.color = levelColor;
					_bgColor.enabled = true;
				}
				
				// Wraps each value in a colour tag; for example, "+25%" becomes
				// "<#hex>+25%</color>".
				_coinPackageMultiplierText.text = string.Format("<#{0}>{1}</color>", hexValueForColor, _coinPackageMultiplierText.text);
				_vipPointMultiplierText.text = string.Format("<#{0}>{1}</color>", hexValueForColor, _vipPointMultiplierText.text);
				_dailyGiftMultiplierText.text = string.Format("<#{0}>{1}</color>", hexValueForColor, _dailyGiftMultiplierText.text);
				if (_xpPointMultiplierText != null)
				{
					_xpPointMultiplierText.text = string.Format("<#{0}>{1}</color>", hexValueForColor, _xpPointMultiplierText.text);
				}
				if (_bonusKeysUnlockedText != null)
				{
					_bonusKeysUnlockedText.text = string.Format("<#{0}>{1}</color>", hexValueForColor, _bonusKeysUnlockedText.text);
				}
			}
			else if (level > model.GetCurrentLevel() && _hexValueForNextLevelsText.IsNotEmpty())
			{
				// Higher levels get the next-levels colour only when that hex is set; lower levels
				// stay untinted.
				_coinPackageMultiplierText.text = string.Format("<#{0}>{1}</color>", _hexValueForNextLevelsText, _coinPackageMultiplierText.text);
				_vipPointMultiplierText.text = string.Format("<#{0}>{1}</color>", _hexValueForNextLevelsText, _vipPointMultiplierText.text);
				_dailyGiftMultiplierText.text = string.Format("<#{0}>{1}</color>", _hexValueForNextLevelsText, _dailyGiftMultiplierText.text);
				if (_xpPointMultiplierText != null)
				{
					_xpPointMultiplierText.text = string.Format("<#{0}>{1}</color>", _hexValueForNextLevelsText, _xpPointMultiplierText.text);
				}
				if (_bonusKeysUnlockedText != null)
				{
					_bonusKeysUnlockedText.text = string.Format("<#{0}>{1}</color>", _hexValueForNextLevelsText, _bonusKeysUnlockedText.text);
				}
			}

			// The level name uses the level's own text colour, including the suffix when the
			// classic current-level branch added it.
			if (_colorizeVIPLevel) 
			{
				_levelNameText.text = string.Format("<#{0}>{1}</color>", hexValueForLevelColor, model.GetNameForVipLevel(level).ToUpper());
			}
			else
			{
				_levelNameText.text = string.Format("{0}", model.GetNameForVipLevel(level).ToUpper());
			}
		}
		else
		{
			// Older layout: the name is followed by sprite index 0 from the TextMeshPro sprite
			// asset.
			_levelNameText.text = string.Format("{0}  <sprite=0>", model.GetNameForVipLevel(level));
			
			// Vacation builds show the package multiplier as a factor, so 0.25 becomes "1.25x";
			// other builds show "+25%".
			if (GameSettings.instance._isSlotsVacation)
			{
				_coinPackageMultiplierText.text = string.Format((1.0f + model.GetCoinPackageMultiplierForVipLevel(level)).ToString() + "x");
			}
			else
			{
				_coinPackageMultiplierText.text = string.Format("+" + (100.0f * model.GetCoinPackageMultiplierForVipLevel(level)).ToString() + "%");
			}

			_vipPointMultiplierText.text = string.Format((model.GetVipPointMultiplierForVipLevel(level)).ToString() + "x");
			_xpPointMultiplierText.text = string.Format((model.GetXpMultiplierForVipLevel(level)).ToString() + "x");
			_vipSupportText.text = model.GetVipServiceForVipLevel(level) ? "Yes" : "No";
			_bonusKeysUnlockedText.text = model.GetBonusKeysForVipLevel(level).ToString();
			_dailyGiftMultiplierText.text = string.Format((model.GetDailyGiftMultiplierForVipLevel(level)).ToString() + "x");
			
			// Only the current and next levels get a caption and background; other rows keep
			// whatever the prefab has.
			if (level == model.GetCurrentLevel())
			{
				_currentOrNextVipLevelText.gameObject.SetActive(true);
				_currentOrNextVipLevelText.text = "Current VIP Level";
				_currentVipLevelBackground.gameObject.SetActive(true);
			}
			else if (level == model.GetCurrentLevel() + 1)
			{
				_currentOrNextVipLevelText.gameObject.SetActive(true);
				_currentOrNextVipLevelText.text = "Next VIP Level";
				_nextVipLevelBackground.gameObject.SetActive(true);
			}
		}

		if (_layoutElement != null)
		{
			// Adds _widthDiff per level to the minimum width, so level 3 with a diff of 10 adds
			// 30; the width grows again if the same row is filled twice.
			_layoutElement.minWidth += _widthDiff * level;
		}
	}
}
