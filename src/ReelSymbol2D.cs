/*
 * Draws a reel symbol in 2D with a pooled SymbolAnimation under the symbol root, and handles
 * several cases on top of that. Tall symbols span several cells: the cell at tall position 0 holds
 * the animation, and the other cells point to it as their owner. Expanding animations sit under an
 * "Anim Holder" child that is scaled open. Bonus comets can explode when the symbol stops in a
 * visible row. Init must run first, because it creates the holder and the refs list. Payline
 * animation is handed to OffScreenCameras while the symbol is hidden, and the symbol is shown
 * again afterwards. ClearData returns pooled animations and hands a tall animation on to a
 * remaining cell before resetting.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public sealed class ReelSymbol2D : ReelSymbol
{
  /// <summary>
  /// Created in Init; PlayExpandableSymbolAnim parents expand animations here and scales it.
  /// </summary>
  Transform _animationHolder;
  SymbolAnimation _symbolAnimation;
  SymbolAnimation _expandingSymbolAnimation;
  SymbolAnimation _substituteAnimation;

  /// <summary>
  /// When set, PlaySymbolAnim forwards to this symbol instead of animating itself.
  /// </summary>
  ReelSymbol _overrideAnimationSymbol;

  bool _isExpanded;
  /// <summary>
  /// Set only by SetExpandAnimation; it makes PlaySymbolAnim take the normal path with the expand
  /// animation passed in as a custom animation.
  /// </summary>
  bool _dummyExpand;

  /// <summary>
  /// On an owning cell, the other cells that share its tall animation.
  /// </summary>
  public List<ReelSymbol2D> _TallSymbolRefs { get; private set; }

  CometController _comet;

  public override void Init(int reelId, Transform parent, float width, float height)
  {
    base.Init(reelId, parent, width, height);
    
    GameObject animationHolderObj = new GameObject("Anim Holder");
    _animationHolder = animationHolderObj.transform;
    _animationHolder.parent = transform;
    // Parenting keeps the world position, so local position is zeroed afterwards.
    _animationHolder.localPosition = Vector3.zero;

    _TallSymbolRefs = new List<ReelSymbol2D>();
  }

  public void UpdatePosition(float yPos, float z)
  {
    // y is negated, so a larger yPos places the symbol lower on the reel.
    transform.localPosition = new Vector3(0, -yPos, z);
  }

  public override void OnSymbolStopped(bool visible)
  {
    // The mask id is one bit: offset 0 on even reels and 4 on odd ones, plus _SymbolId % 4.
    // Example: reel 3 and id 6 give 4 + 2 = bit 6, which is 64.
    int row = (_ReelId % 2) * 4;
    _UniqueMaskId = (int)Mathf.Pow(2, (_SymbolId % 4) + row);

    if (_symbolAnimation != null && _symbolAnimation._mask != null)
    {
      _symbolAnimation.SetMaskId(_UniqueMaskId);
    }

    CometExplode();
  }

  public override void SetSpriteData(SymbolSpriteData data, ReelSpinVFXConfiguration vfxConfig = null)
  {
    base.SetSpriteData(data, vfxConfig);
    // data must not be null here, because CreateStaticAnimation reads its fields.
    CreateStaticAnimation(data);
    ShowSymbol();
  }

  public bool IsMissingSprite()
  {
    return _symbolAnimation == null;
  }

  public void SetSubstituteSymbol(SymbolSpriteData data)
  {
    // A static prefab, chosen per reel, takes priority over the animation prefab.
    SymbolAnimation prefab = data._symbolStaticPrefab != null ? data.GetCurrentStaticSymbol(_ReelId) : data._symbolAnimationPrefab;
    SymbolAnimation substituteAnim = SymbolPoolManager.GetFromPool(prefab);
    substituteAnim.SetMaskIdToReel(_ReelId);
    HelperMethods.ChangeLayer(substituteAnim.gameObject, Layers.symbolsLayerMask, true);
    substituteAnim._t.parent = _SymbolRoot;
    substituteAnim._t.localPosition = Vector3.zero;
    substituteAnim._t.localScale = Vector3.one;
    substituteAnim.name = "substitute-static-animation";
    // Kept apart from _symbolAnimation, and pooled again separately in ClearData.
    _substituteAnimation = substituteAnim;
    _substituteAnimation.Attached(this);
    ShowSymbol();  
  }

  public void CreateStaticAnimation(SymbolSpriteData newSprite)
  {
    // With neither prefab set, no animation is created and the tall fields keep their previous
    // values.
    if (newSprite._symbolAnimationPrefab == null && newSprite._symbolStaticPrefab == null)
    {
      Debug.LogError("Symbol static animation not assigned " + newSprite._symbolValue);
      return;
    }
    // Stackable short symbols are treated as single cells, whatever tall position the data gives.
    _TallPos = newSprite._stackableShortSymbol ? -1 : newSprite._tallSymbolPosition;
    _TallSymbolHeight = _TallPos > -1 ?  newSprite._tallSymbolHeight : 0;

    Vector3 offsetPos = Vector3.zero;
    bool specialSymbol = false;

    if (_TallPos > -1)
    {
      // Only the cell at tall position 0 gets an animation; the other cells of the tall symbol
      // return with none.
      if (_TallPos > 0)
      {
        return;
      }
      
      offsetPos = LocalPositionForTallPosition();
      specialSymbol = true;
    }

    SymbolAnimation prefab = newSprite._symbolStaticPrefab != null ? newSprite.GetCurrentStaticSymbol(_ReelId) : newSprite._symbolAnimationPrefab;

    if (newSprite._tallSymbolHeight > 0 && newSprite._dynamicHeightTallSymbols != null && newSprite._dynamicHeightTallSymbols.Length > 0)
    {
      // The dynamic array is indexed by height minus one; for example, height 3 picks element 2.
      prefab = newSprite._dynamicHeightTallSymbols[newSprite._tallSymbolHeight - 1];
    }
    
    SymbolAnimation anim = SymbolPoolManager.GetFromPool(prefab);
    anim.SetMaskIdToReel(_ReelId);
    HelperMethods.ChangeLayer(anim.gameObject, Layers.symbolsLayerMask, true);
    anim._t.parent = _SymbolRoot;
    anim._t.localPosition = offsetPos;

    if (!Mathf.Approximately(newSprite._zOffset, 0))
    {
      // A non-zero offset subtracts 50 plus the offset from local z; for example, _zOffset 10
      // gives z -60.
      anim._t.localPosition -= new Vector3(0, 0, 50 + newSprite._zOffset);
    }

    anim._t.localScale = Vector3.one;

    if (specialSymbol)
    {
      anim.name = "tall-static-animation";
      // The cell at position 0 also records the animation as _AttachedTallSymbol; ClearData passes
      // it on and RestorePosition relayers it.
      _AttachedTallSymbol = anim;
    }
    else
    {
      anim.name = "static-animation";
    }

    _symbolAnimation = anim;
    _symbolAnimation.Attached(this);
  }

  public void SetTallSymbolOwner(ReelSymbol2D owner)
  {
    // A non-owning cell drops its own tall reference; PlaySymbolAnim then forwards to the owner.
    _AttachedTallSymbol = null;
    _AttachedTallSymbolOwner = owner;
  }

  public void SetTallSymbol(List<ReelSymbol2D> tallSymbolRefs, SymbolAnimation ts)
  {
    if (ts == null)
    {
      return;
    }

    // This cell becomes the owner: it takes the animation, reparents it under its own object at
    // its own tall offset, and marks every ref as owned by it.
    _AttachedTallSymbolOwner = null;
  
    _AttachedTallSymbol = ts;
    _symbolAnimation = ts;

    _symbolAnimation.transform.SetParent(gameObject.transform);
    _symbolAnimation.transform.localPosition = LocalPositionForTallPosition();

    _TallSymbolRefs = tallSymbolRefs;

    for (int i = 0; i < tallSymbolRefs.Count; i += 1)
    {
      tallSymbolRefs[i].SetTallSymbolOwner(this);
    }
  }

  public Vector3 LocalPositionForTallPosition()
  {
    // Offset from this cell to the middle of the tall symbol, equal to ((height - 1) / 2 -
    // _TallPos) * _SymbolHeight with z -5. Example: height 4 and position 1 give 0.5 heights.
    // Heights other than 2, 3 or 4 give zero.
    Vector3 offsetPos = Vector3.zero;
    if (_TallSymbolHeight == 3)
    {
      switch (_TallPos)
      {
          case 0:
              offsetPos = new Vector3(0, _SymbolHeight * 1, -5.0f);
              break;

          case 1:
              offsetPos = new Vector3(0, _SymbolHeight * 0, -5.0f);
              break;

          case 2:
              offsetPos = new Vector3(0, -_SymbolHeight * 1, -5.0f);
              break;
      }
    }
    else if (_TallSymbolHeight == 4)
    {
      switch (_TallPos)
      {
          case 0:
              offsetPos = new Vector3(0, _SymbolHeight * 1.5f, -5.0f);
              break;

          case 1:
              offsetPos = new Vector3(0, _SymbolHeight * 0.5f, -5.0f);
              break;

          case 2:
              offsetPos = new Vector3(0, -_SymbolHeight * 0.5f, -5.0f);
              break;

          case 3:
              offsetPos = new Vector3(0, -_SymbolHeight * 1.5f, -5.0f);
              break;
      }
    }
    else if (_TallSymbolHeight == 2)
    {
      switch (_TallPos)
      {
          case 0:
              offsetPos = new Vector3(0, _SymbolHeight * 0.5f, -5.0f);
              break;

          case 1:
              offsetPos = new Vector3(0, _SymbolHeight * -0.5f, -5.0f);
              break;
      }
    }

    return offsetPos;
  }
  
  /// <summary>
  /// The animation is supplied from outside and its local position is left as is. _SymbolValue
  /// changes while _SpriteData keeps its old value.
  /// </summary>
  public void SetExpandAnimation(SymbolAnimation expandAnim, SymbolValue newValue)
  {
    _expandingSymbolAnimation = expandAnim;
    if (_expandingSymbolAnimation._mask != null)
    {
    _expandingSymbolAnimation.SetMaskId (_UniqueMaskId);
    }
    HelperMethods.ChangeLayer(_expandingSymbolAnimation.gameObject, Layers.symbolsLayerMask, true);
    _expandingSymbolAnimation._t.parent = _animationHolder;
    _isExpanded = true;
    _dummyExpand = true;
    _SymbolValue = newValue;
  }

  public override void PlayExpandableSymbolAnim(int expSymbolPos, float animTime)
  {
    // Offset measured from position 1 in symbol heights; for example, expSymbolPos 0 gives
    // -_SymbolHeight.
    float yPos = (expSymbolPos - 1) * _SymbolHeight;

    if (_SpriteData._expandingSymbolAnimation != null && _animationHolder != null)
    {
      // Instantiated rather than pooled, so HideExpandingAnim destroys it instead of returning it.
      _expandingSymbolAnimation = Instantiate(_SpriteData._expandingSymbolAnimation);
      if (_expandingSymbolAnimation._mask != null)
      {
        _expandingSymbolAnimation.SetMaskId (_UniqueMaskId);
      }
      HelperMethods.ChangeLayer(_expandingSymbolAnimation.gameObject, Layers.symbolsLayerMask, true);
      _expandingSymbolAnimation._t.parent = _animationHolder;
      _expandingSymbolAnimation._t.localPosition = new Vector3(0, yPos, -300);
      _isExpanded = true;
    }

    if (_animationHolder != null)
    {
      // The holder is squashed to 0.1 on y, its local y is reset to 0, and it is tweened back to
      // full scale over animTime.
      _animationHolder.localScale = new Vector3(1,0.1f,1);

      Vector3 newPos = _animationHolder.localPosition;
      newPos.y = 0;
      _animationHolder.localPosition = newPos;
      
      DOTween.To(()=> _animationHolder.localScale, pos => _animationHolder.localScale = pos, Vector3.one, animTime);
    }
    
    GameObject prefab = SlotMachine.instance._themeConfig._fxExpandPrefab;
    if (prefab != null)
    {
      GameObject expandingFx = GameObject.Instantiate(prefab);  
      if (expandingFx != null)
      {
        Vector3 pos = _animationHolder.transform.position;
        // The effect is placed at z -80, and its object is destroyed after a delay of 2.
        pos.z = -80;
        expandingFx.transform.position = pos;
        ExpandController expandController = expandingFx.GetComponent<ExpandController>();
        if (expandController != null)
        {
          expandController.Animate(animTime, yPos);
        }
      }      
      HelperMethods.CallAfterDelay(()=>
      {
        GameObject.Destroy(expandingFx);
      }, 2);
    }
  }

  public void HideExpandingAnim()
  {
    if (_isExpanded)
    {
      if (_expandingSymbolAnimation != null)
      {
        Destroy(_expandingSymbolAnimation.gameObject);
        _expandingSymbolAnimation = null;
      }
      _isExpanded = false;
    }
  }

  public void SetOverrideAnimation(ReelSymbol symbol)
  {
    _overrideAnimationSymbol = symbol;
  }

  public override void ClearData()
  {
    // Expand animations are removed first. The cell then detaches from its owner.
    HideExpandingAnim();
  
    if (_AttachedTallSymbolOwner != null)
    {
      _AttachedTallSymbolOwner._TallSymbolRefs.Remove(this);  
    }

    // An owner with refs hands its animation to the last ref. Example: with refs [B, C], C is
    // removed, receives [B] and the animation, and becomes B's owner. _symbolAnimation is then
    // nulled so it is not pooled.
    if (_TallSymbolRefs.Count > 0)
    {
      ReelSymbol2D lastSymbol = _TallSymbolRefs[_TallSymbolRefs.Count - 1];
      _TallSymbolRefs.Remove(lastSymbol);
      lastSymbol.SetTallSymbol(_TallSymbolRefs, _AttachedTallSymbol);
      _symbolAnimation = null;
    }
    
    if (_symbolAnimation != null)
    {
      // Any other animation returns to the pool.
      SymbolPoolManager.ReturnToPool(_symbolAnimation);
      _symbolAnimation = null;
    }

    if (_substituteAnimation != null)
    {
      SymbolPoolManager.ReturnToPool(_substituteAnimation);
      _substituteAnimation = null;
    }

    // The base resets the tall position and height, the sprite data and the ignore flag.
    base.ClearData();
    
    _AttachedTallSymbol = null;
    _AttachedTallSymbolOwner = null;

    _overrideAnimationSymbol = null;
  
    _dummyExpand = false;

    _TallSymbolRefs = new List<ReelSymbol2D>();

    if (_comet != null)
    {
      Destroy(_comet.gameObject);
    }
  }

  public override void SetVfx(ReelSpinVFXConfiguration vfxConfig)
  {

  }

  public void CreateComet(SymbolSpriteData data)
  {
    // Nothing happens without the machine instance, its theme config and the bonus prefab, or when
    // the symbol is not a fly-by symbol.
    if (SlotMachine.instance == null || SlotMachine.instance._themeConfig == null || SlotMachine.instance._themeConfig._fxBonusSymbolPrefab == null)
    {
      return;
    }

    if (!SlotMachine.instance._themeConfig.IsFlyBySymbol(data._symbolValue))
    {
      return;
    }

    GameObject prefab = GameObject.Instantiate(SlotMachine.instance._themeConfig._fxBonusSymbolPrefab);
    prefab.transform.SetParent(_symbolRoot);
    prefab.transform.localPosition = Vector3.zero;

    _comet = prefab.GetComponent<CometController>();
    if (_comet != null)
    {
      _comet.Animate(3);
    }

    return;
  }

  void CometExplode()
  {
    if (_comet == null)
    {
      return;
    }

    // The comet explodes only when the visible index lies inside the reel's visible rows, taken
    // from the config entry at _ReelId.
    ReelsConfig.Reel reelConfig = SlotMachine.instance._model._reelsConfig._Reels[_ReelId];
    if (_SymbolVisibleId >= 0 && _SymbolVisibleId < reelConfig._NumSymbolsVisible)
    {
      _comet.Explode();
    }
  }
  
  public override void PlaySymbolAnim(SymbolHighlight symbolHighlight, PaylineController.PaylineAnimationState state)
  {
    // Coroutines cannot be started on an inactive object, so inactive symbols skip.
    if (!gameObject.activeInHierarchy)
    {
      return;
    }

    if(_ignoreAnimation)
    {
      return;
    }

    // Precedence runs: override symbol, then a real expansion, then the tall owner, then this
    // symbol's own animation.
    if (_overrideAnimationSymbol != null)
    {
      _overrideAnimationSymbol.PlaySymbolAnim(symbolHighlight, state);
      return;
    }
    
    if (_isExpanded && !_dummyExpand)
    {
      // A real expansion plays only when the sprite data has an expanding animation; otherwise
      // nothing plays.
      if (_SpriteData._expandingSymbolAnimation != null)
      {
        StartCoroutine(PlayCustomAnimationCor(OffScreenCameras.AnimationSource.Expanding, state));
      }

      return;
    }

    if (_AttachedTallSymbolOwner != null)
    {
      _AttachedTallSymbolOwner.PlaySymbolAnim(symbolHighlight, state);
    }
    else 
    {
      StartCoroutine(PlayCustomAnimationCor(OffScreenCameras.AnimationSource.Normal, state, _dummyExpand ? _expandingSymbolAnimation : null));
    }
  }

  public void PlaySpecialSymbolAnimation(float animTime)
  {
    // A special animation runs for the given time with no payline state.
    StartCoroutine(PlayCustomAnimationCor(OffScreenCameras.AnimationSource.Special, null, null, animTime));
  }

  IEnumerator PlayCustomAnimationCor(OffScreenCameras.AnimationSource source, PaylineController.PaylineAnimationState state, SymbolAnimation customAnim = null, float animTime = 0)
  {
    // The symbol stays hidden while OffScreenCameras plays it. It waits animTime, or
    // SlotMachine._paylineAnimTime when animTime is about zero, then pauses the animation and
    // shows the symbol again.
    HideSymbol();

    if (OffScreenCameras.instance != null)
    {
      OffScreenCameras.instance.PlayAnimation(this, source, state, customAnim);  
    }

    float waitTime = Mathf.Approximately(animTime, 0) ? SlotMachine._paylineAnimTime : animTime;
    yield return new WaitForSeconds(waitTime);

    if (OffScreenCameras.instance != null)
    {
      OffScreenCameras.instance.PauseAnimation(this);
    }

    ShowSymbol();
  }
}
