using UnityEngine;

/// <summary>
/// A text in one of the game's number fonts: prices as the store gives them, amounts grouped in
/// thousands between the text's prefix and suffix.
/// </summary>
public class CustomFont : MonoBehaviour
{
    public TextBoxProxy _text;
    public string _prefix = "";
    public string _suffix = "";

    public void SetPriceText(string price)
    {
        _text.text = price;
    }

    public void SetTextSpecial(double value)
    {
        _text.text = _prefix + value.ToString("N0") + _suffix;
    }
}
