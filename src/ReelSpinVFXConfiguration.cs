using UnityEngine;

/// <summary>
/// One visual effect of a reel spin block: the machine glow (rainbow or a solid colour, at an
/// intensity) and the reel's anticipation effect; it may also hand each reel an effect of its own.
/// </summary>
public class ReelSpinVFXConfiguration : MonoBehaviour
{
    public enum ReelSpinVfxType
    {
        None,
        Rainbow,
        SolidColor
    }

    public enum RainbowType
    {
        Rainbow,
        RainbowSideOnly,
        ThemeAnticipation,
        ThemeSpin
    }

    public ReelSpinVfxType _type;
    public float _intensity = 1f;
    public RainbowType _rainbowType;
    public float _rainbowSpeed = 1f;
    public float _rainbowStart;
    public Color _color = Color.white;

    public bool _reelEffect;
    public bool _anticipationOn;

    /// <summary>
    /// Per reel (by index), the effect that reel gets while this one runs; null leaves a reel alone.
    /// </summary>
    public ReelSpinVFXConfiguration[] _reelVfx;

    public bool HasReelVFX
    {
        get { return _reelVfx != null && _reelVfx.Length > 0; }
    }

    public Color GetColor()
    {
        return _color;
    }
}
