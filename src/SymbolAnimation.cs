using UnityEngine;

/// <summary>
/// A symbol's art on the reels, in the paytable and off screen for its win: its Spine skeletons play
/// the win animation for a payline pulse, or the special one, and are masked by the reel or by the
/// symbol's own mask.
/// </summary>
public class SymbolAnimation : MonoBehaviour
{
    public enum UsedCamera
    {
        Reels,
        Symbols
    }

    /// <summary>
    /// Mask ids of whole reels start here, above the symbol masks (powers of two up to 128).
    /// </summary>
    public const int REEL_MASK_ID_BASE = 256;

    public string _winAnimation = "win";
    public string _specialAnimation = "special";
    public bool _rewindOnEachPulse = true;
    public MaskedAnimation _mask;

    [HideInInspector]
    public int _poolIndex = -1;
    [HideInInspector]
    public int _maskId;
    [HideInInspector]
    public UsedCamera _usedCamera;
    [HideInInspector]
    public SymbolValue _symbolValue = SymbolValue.None;
    [HideInInspector]
    public string _skin;

    private Transform __t;

    public Transform _t
    {
        get
        {
            if (__t == null)
            {
                __t = transform;
            }
            return __t;
        }
    }

    public void Attached(ReelSymbol2D symbol)
    {
        _symbolValue = symbol._SymbolValue;
        string skin = SymbolAnimationSkinOverrides.instance != null ? SymbolAnimationSkinOverrides.instance.GetSkin(_symbolValue) : null;
        if (skin != null)
        {
            SetSkin(skin);
        }
    }

    public void SetSkin(string skin)
    {
        _skin = skin;
    }

    public void SetMaskId(int id)
    {
        _maskId = id;
        if (_mask != null)
        {
            _mask.SetMaskId(id);
        }
    }

    public void SetMaskIdToReel(int reelId)
    {
        SetMaskId(REEL_MASK_ID_BASE + reelId);
    }

    /// <summary>
    /// Plays the win animation from its start: once per pulse, or looping through the pulses when
    /// it does not rewind on each.
    /// </summary>
    public void Play(PaylineController.PaylineAnimationState state)
    {
        SetAnimation(_winAnimation, !_rewindOnEachPulse);
    }

    public void PlaySpecialAnimation()
    {
        SetAnimation(_specialAnimation, false);
    }

    /// <summary>
    /// Back to the still pose.
    /// </summary>
    public void Rewind()
    {
        foreach (SkeletonAnimation skeleton in GetComponentsInChildren<SkeletonAnimation>(true))
        {
            if (skeleton.state != null)
            {
                skeleton.state.ClearTracks();
            }
        }
    }

    private void SetAnimation(string animation, bool loop)
    {
        foreach (SkeletonAnimation skeleton in GetComponentsInChildren<SkeletonAnimation>(true))
        {
            if (skeleton.state == null)
            {
                skeleton.Reset();
            }
            skeleton.state.SetAnimation(0, animation, loop);
        }
    }
}
