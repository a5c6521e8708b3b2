using DG.Tweening;
using UnityEngine;

/// <summary>
/// A symbol on 3D reels: a payline blinks it by dimming its material and lighting it up again. No
/// machine of this game has 3D reels (see the README).
/// </summary>
public class ReelSymbol3D : ReelSymbol
{
    public void TurnOff(bool immediately)
    {
        SetColor(new Color(0.3f, 0.3f, 0.3f, 1f), immediately);
    }

    public void TurnOn(bool immediately)
    {
        SetColor(Color.white, immediately);
    }

    private void SetColor(Color color, bool immediately)
    {
        Material material = GetComponentInChildren<Renderer>().sharedMaterial;
        if (immediately)
        {
            material.SetColor("_Color", color);
        }
        else
        {
            DOTween.To(() => material.GetColor("_Color"), c => material.SetColor("_Color", c), color, 0.1f);
        }
    }
}
