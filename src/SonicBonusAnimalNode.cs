using UnityEngine;

/// <summary>
/// One animal on the bonus game's prize track: its prize, a highlight while it is the current one,
/// and its picture once reached.
/// </summary>
public class SonicBonusAnimalNode : MonoBehaviour
{
    public TextBoxProxy _prizeText;
    public GameObject _highlight;
    public GameObject _image;

    public void SetPrizeAmount(double amount)
    {
        _prizeText.text = amount.ToString("N0");
    }

    public void SetHighlight(bool on)
    {
        _highlight.SetActive(on);
    }

    public void ShowImage()
    {
        _image.SetActive(true);
    }
}
