using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One choice of an option pick screen (the Button on its object); it can be picked only between
/// StartPick and EndPick.
/// </summary>
public class OptionPickScreenButton : MonoBehaviour
{
    public string _pickOptionId;
    public FreeSpinsWithMultipliers.Multipliers _multiplier;

    public event Action<OptionPickScreenButton> OnClick;

    private Button _button;
    private bool _picking;

    private void Awake()
    {
        _button = GetComponent<Button>();
        _button.onClick.AddListener(Clicked);
    }

    public void StartPick()
    {
        _picking = true;
        _button.interactable = true;
    }

    public void EndPick()
    {
        _picking = false;
        _button.interactable = false;
    }

    private void Clicked()
    {
        if (_picking && OnClick != null)
        {
            OnClick(this);
        }
    }
}
