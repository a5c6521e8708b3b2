/*
 * Adds 2D presentation to the reel. This covers a sized mask and edit collider, a scrolling
 * background that follows each Spin, and placement of symbols by offset and slot. It also links
 * tall symbols and substitutes sprites on recycling, applies anticipation effects from the VFX
 * list, and tweens expand animations over visible symbols.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public sealed class ReelController2D : ReelController
{
    [SerializeField]
    private ReelMask _reelMask;
    [SerializeField]
    private ScrollingSprite _bg;
    [SerializeField]
    private BoxCollider _reelEditCollider;

    public override void Init(int id, ReelsConfig reelsConfig, Transform parent, float reelWidth, float reelPadding)
    {
        base.Init(id, reelsConfig, parent, reelWidth, reelPadding);
        gameObject.layer = LayerMask.NameToLayer(Layers.symbols);
    }

    public override void ResetMask()
    {
        _reelMask.ResetMask();
    }

    public override void OnMachineLoad(SlotMachineThemeConfig themeConfig)
    {
        base.OnMachineLoad(themeConfig);

        // Mask height covers exactly the visible symbols, and width adds the theme's extra mask
        // plus, if enabled, the reel padding. The collider matches the visible area so mouse drags
        // reach OnMouseDown.
        float totalHeight = (_symbolDistance) * _numSymbolsVisible;
        float totalWidth = _reelWidth + themeConfig._extraReelMask.x + (_maskIncludesPadding ? themeConfig._ReelPadding : 0f);
        _reelMask.CreateMask(totalWidth, totalHeight + themeConfig._extraReelMask.y);
        _reelEditCollider.size = new Vector3(_reelWidth, totalHeight, 1);

        if (themeConfig._config._reelBg != null) {
            _bg.ApplySkin(themeConfig._config._reelBg);
            _bg.Show();
            _bg.Setup();
        }
        else {
            _bg.Hide();
        }
    }

    protected override void OnResetForSpin()
    {
        base.OnResetForSpin();
        for (var i = 0; i < _numSymbolsVisible; i++) {
            _symbolsVisible[i].ShowSymbol();
        }
    }

    protected override ReelSymbol CycleSymbol(SymbolSpriteData data, ReelSpinVFXConfiguration vfx = null)
    {
        var symbol = (base.CycleSymbol(data, vfx)) as ReelSymbol2D;
        var other = (_lastSymbol as ReelSymbol2D);
        // The previous recycled symbol, or its tall owner if it has one, decides whether the new
        // symbol extends that tall symbol.
        var tallSymbol = other._AttachedTallSymbolOwner ?? other;

        bool addedExtraTall = false;
        if (tallSymbol._TallPos > -1 && symbol._TallPos > 0) {
            tallSymbol._TallSymbolRefs.Add(symbol);
            symbol.SetTallSymbolOwner(tallSymbol);
            addedExtraTall = true;
        }

        _lastSymbol = symbol as ReelSymbol2D;

        // Symbols attached to a tall owner keep their missing sprite instead of getting a random
        // substitute.
        if (symbol.IsMissingSprite() && !addedExtraTall)
            symbol.SetSubstituteSymbol(_scmm.GetRandomSubstituteSprite());

        symbol.CreateComet(data);
        return symbol;
    }

    /// <summary>
    /// Picks the first non-null entry without its own reel VFX whose type is not None and whose
    /// _reelEffect is set. If none matches, the anticipation effect keeps its current state.
    /// </summary>
    public override void SetReelVFX(List<ReelSpinVFXConfiguration> vfx)
    {
        base.SetReelVFX(vfx);
        ReelSpinVFXConfiguration firstEffect = null;
        for (var j = 0; j < vfx.Count; j++) {
            var v = vfx[j];
            if (v == null) {
                Debug.LogError("What the hell! Reel VFX null in " + _reelId);
                continue;
            }

            if (v.HasReelVFX)
                continue;

            if (v._type != ReelSpinVFXConfiguration.ReelSpinVfxType.None && v._reelEffect) {
                firstEffect = v;
                break;
            }
        }

        if (firstEffect != null)
            _anticipationEffect.SetActive(firstEffect._anticipationOn);
    }

    public override void OnMachineDisable()
    {
        base.OnMachineDisable();
        SymbolPoolManager.DestroyPools();
    }

    protected override void UpdateReelBackground(float distance)
    {
        base.UpdateReelBackground(distance);
        _bg.ScrollBg(distance);
    }

    protected override void UpdateSymbolPosition(ReelSymbol symbol, float posMod)
    {
        base.UpdateSymbolPosition(symbol, posMod);
        var r = (symbol as ReelSymbol2D);
        // With _symbolDistance 100, ReelPosition 0 and posMod 1, the symbol sits at 150 and gets
        // -0.01 as its second value.
        float pos = (-ReelPosition + (posMod * _symbolDistance) + _symbolDistanceHalf);
        r.UpdatePosition(pos, posMod * -0.01f);
    }

    public void AnimateExpandedSymbols(SymbolValue newValue, Vector3 startPos, SymbolAnimation anim, float expandTime)
    {
        for (var i = 0; i < _numSymbolsVisible; i++) {
            var dummy = Instantiate(anim);
            HelperMethods.ChangeLayersRecursively(dummy._t, Layers.symbols);

            var s = _symbolsVisible[i] as ReelSymbol2D;
            s.SetExpandAnimation(dummy, newValue);

            // Each copy flies from startPos to its symbol's position, 100 units further toward
            // negative z, over expandTime.
            DOTween.To(() => startPos, (v) => dummy._t.position = v, s.transform.position + new Vector3(0f, 0f, -100f), expandTime).SetEase(Ease.OutQuad);
        }
    }
}
