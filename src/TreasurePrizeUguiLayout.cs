using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One prize shown in a window (a day of a streak reward, a gift): the icon of its type and the
/// amount.
/// </summary>
public class TreasurePrizeUguiLayout : MonoBehaviour
{
    [Serializable]
    public class PrizeIcon
    {
        public TreasurePrizeType _type;
        public Sprite _sprite;
    }

    public Image _icon;
    public TextMeshProUGUI _amountText;
    public PrizeIcon[] _icons;

    public void Init(TreasurePrizeType type, double amount)
    {
        _amountText.text = amount.ToString("N0");

        for (int i = 0; i < _icons.Length; i++)
        {
            if (_icons[i]._type == type)
            {
                _icon.sprite = _icons[i]._sprite;
                break;
            }
        }
    }
}
