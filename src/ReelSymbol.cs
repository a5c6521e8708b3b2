/*
 * Base reel-symbol behaviour shared by the symbol types: it holds the reel id, the symbol's ids,
 * its sprite data and tall-symbol links, and shows or hides it through a serialized root
 * transform. Init must run before use to set the reel id, cell size, parent and layer.
 * SetSpriteData and ClearData set and reset per-spin state. The empty virtual hooks are meant for
 * subclasses to override. MoveToPosition records the position that RestorePosition later returns
 * to, so a restore should follow a move.
 */
using System;
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class ReelSymbol : MonoBehaviour
{
  /// <summary>
  /// Visibility is switched on this root's GameObject rather than on the component's own object.
  /// </summary>
  [SerializeField] protected Transform _symbolRoot;

  public int _SymbolId { get; protected set; }
  public int _SymbolVisibleId { get; protected set; }
  public int _ReelId { get; protected set; }

  public Transform _SymbolRoot
  {
    get { return _symbolRoot; }
  }

  public ReelSymbol2D _AttachedTallSymbolOwner { get; protected set; }
  public SymbolAnimation _AttachedTallSymbol { get; protected set; }

  public int _TallPos { get; protected set; }
  public int _TallSymbolHeight { get; protected set; }

  public int _UniqueMaskId { get; protected set; }
  public SymbolValue _SymbolValue { get; protected set; }

  public SymbolSpriteData _SpriteData { get; protected set; }

  /// <summary>
  /// When true, subclasses skip payline animation; ClearData resets it to false.
  /// </summary>
  protected bool _ignoreAnimation = false;
  /// <summary>
  /// World position captured by MoveToPosition and read back by RestorePosition; it stays
  /// Vector3.zero until a move happens.
  /// </summary>
  private Vector3 _originalPos;

  public float _SymbolWidth { get; private set; }
  public float _SymbolHeight { get; private set; }

  //Basic platform-independent funcs
  public void HideSymbol()
  {
    _SymbolRoot.gameObject.SetActive(false);
  }

  public void ShowSymbol()
  {
    _SymbolRoot.gameObject.SetActive(true);
  }

  public void SetIgnoreAnimation(bool value)
  {
    _ignoreAnimation = value;
  }

  public virtual Vector3 GetPosition(bool includeOffset = false)
  {
    // The base version ignores includeOffset and returns the root's world position.
    return _SymbolRoot.position;
  }

  /// <summary>
  /// Compares against the sprite data's value, not _SymbolValue, which a subclass may overwrite;
  /// returns false when no data is set.
  /// </summary>
  public bool SymbolDataValueEquals(SymbolValue symbolValue)
  {
    return _SpriteData != null && _SpriteData._symbolValue == symbolValue;
  }

  //Symbol-specific init
  public virtual void Init(int reelId, Transform parent, float width, float height) 
  {
    _ReelId = reelId;
    _SymbolWidth = width;
    _SymbolHeight = height;
    transform.SetParent(parent, false);
    gameObject.layer = LayerMask.NameToLayer(Layers.symbols);
  }

  public void UpdateSymbolIds(int symbolId, int symbolVisibleId)
  {
    _SymbolId = symbolId;
    _SymbolVisibleId = symbolVisibleId;
  }

  public virtual void SetVfx(ReelSpinVFXConfiguration vfxConfig)
  {
    
  }

  public virtual void SetSpriteData(SymbolSpriteData data, ReelSpinVFXConfiguration vfxConfig = null)
  {
    _SpriteData = data;
    // With null data the value falls back to None, so callers can compare _SymbolValue without a
    // null check.
    _SymbolValue = data == null ? SymbolValue.None : data._symbolValue;
  }

  public virtual void ClearData()
  {
    // -1 means "not part of a tall symbol"; subclasses test for _TallPos > -1.
    _TallPos = -1;
    _TallSymbolHeight = 0;
    _SpriteData = null;
    // Ids, the reel id and _SymbolValue are left untouched here; SetSpriteData sets the value
    // again.
    _ignoreAnimation = false;
  }

  public virtual void PlaySymbolAnim(SymbolHighlight symbolHighlight, PaylineController.PaylineAnimationState state)
  {

  }

  public void PaylineHighlight(float delay)
  {
    StartCoroutine(PaylineHighlightCor(delay));
  }

  IEnumerator PaylineHighlightCor(float delay)
  {
    yield return new WaitForSeconds(delay);

    // After the delay, an effect is spawned unparented at this symbol's world position.
    GameObject prefab = SlotMachine.instance._themeConfig._fxPaylinePrefab;
    if (prefab != null)
    {
      GameObject fx = GameObject.Instantiate(prefab);
      if (fx != null)
      {
        fx.transform.position = transform.position;
      }
    }
  }

  public virtual void OnSymbolStopped(bool visible)
  {

  }

  public virtual void PlayExpandableSymbolAnim(int expSymbolPos, float animTime)
  {

  }

  public void MoveToPosition(float zMod, Vector3 finalPos, float duration, Action callback, string newLayer = "")
  {
    if (!string.IsNullOrEmpty(newLayer))
    {
      HelperMethods.ChangeLayer(gameObject, newLayer);    
    }
   
    //To ensure we are drawn over other symbols we need to move down z layer
    _originalPos = transform.position;
    // Only z is pushed by zMod, and the target's z is forced to match, so the tween moves in x and
    // y at the new depth. Example: original z 0 and zMod -10 put the symbol at z -10 at once, then
    // it slides to finalPos with z -10.
    Vector3 forwardPos = _originalPos;
    forwardPos.z += zMod;
    finalPos.z = forwardPos.z;

    finalPos.z = forwardPos.z;
    transform.position = forwardPos;
    DOTween.To(()=> transform.position, pos => transform.position = pos, finalPos, duration).OnComplete(()=> 
    {
      // The callback may be null.
      if (callback != null)
      {
        callback();
      }
    });
  }

  public void RestorePosition(bool animated = false, float duration = 0.25f, string newLayer = "", string newSortingLayer = "")
  {
    if (!animated)
    {
      // Without animation, the layer and sorting layer change only when newLayer is given, and the
      // position snaps back immediately.
      if (!string.IsNullOrEmpty(newLayer))
      {
        HelperMethods.ChangeLayer(gameObject, newLayer);

        //Also change the layer of attached tall symbol if it's there
        if (_AttachedTallSymbol != null)
        {
          HelperMethods.ChangeLayer(_AttachedTallSymbol.gameObject, newLayer);
        }

        UITools.SetSortingLayer(newSortingLayer, gameObject);
      }
     
      transform.position = _originalPos;
    }
    else
    {
      // In the animated branch, the layer and sorting changes run in the completion callback,
      // after the tween lands, and the exact stored position is set once more.
      DOTween.To(()=> transform.position, pos => transform.position = pos, _originalPos, duration).OnComplete(()=> 
      {
        HelperMethods.ChangeLayer(gameObject, newLayer);  
        
         //Also change the layer of attached tall symbol if it's there
        if (_AttachedTallSymbol != null)
        {
          HelperMethods.ChangeLayer(_AttachedTallSymbol.gameObject, newLayer);
        }

        transform.position = _originalPos;
        UITools.SetSortingLayer(newSortingLayer, gameObject);
      });
    }
  }
}
