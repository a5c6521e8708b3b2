using DG.Tweening;
using UnityEngine;

/// <summary>
/// A symbol on 3D reels: a payline blinks it by dimming it and lighting it up again.
/// </summary>
public class ReelSymbol3D : ReelSymbol
{
    public Renderer _renderer;
    public Color _offColor = new Color(0.3f, 0.3f, 0.3f, 1f);
    public float _fadeTime = 0.1f;

    public void TurnOff(bool immediately)
    {
        SetColor(_offColor, immediately);
    }

    public void TurnOn(bool immediately)
    {
        SetColor(Color.white, immediately);
    }

    private void SetColor(Color color, bool immediately)
    {
        Material material = _renderer.sharedMaterial;
        if (material == null)
        {
            return;
        }

        if (immediately)
        {
            material.SetColor("_Color", color);
        }
        else
        {
            DOTween.To(() => material.GetColor("_Color"), c => material.SetColor("_Color", c), color, _fadeTime);
        }
    }
}
