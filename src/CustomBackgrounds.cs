/*
 * Builds background objects under the slot machine from sprite parts set in the inspector. It
 * swaps between the normal background and a free-spins background as free spins start and as their
 * summary begins. Awake picks the compound or the simple pair of arrays. It creates the free-spins
 * background only when that array has entries, and it starts hidden. OnDestroy unsubscribes from
 * both events and destroys whichever backgrounds exist.
 */
using System;
using UnityEngine;


public class CustomBackgrounds : MonoBehaviour
{
    [Serializable]
    public class BackgroundPart
    {
        public tk2dSprite _sprite;
        public Sprite _spriteU;
        public Vector3 _position;
        public Vector3 _scale = Vector3.one;
    }
    public Vector3 _scale = Vector3.one;
    public BackgroundPart[] _bgCompound;
    public BackgroundPart[] _bgCompoundFreeSpins;
    public BackgroundPart[] _bgSimple;
    public BackgroundPart[] _bgSimpleFreeSpins;
    public bool _useCompoundBackground = false;

    private GameObject _background;
    private GameObject _fsBackground;

    private SlotMachine _slotMachine;

    void Awake()
    {
        _slotMachine = SlotMachine.instance;
        _slotMachine.OnStartFreeSpins += OnStartFreeSpins;
        _slotMachine.OnBeforeFreeSpinsSummary += OnBeforeFreeSpinsSummary;
        
        if (_useCompoundBackground)
        {
            _background = CreateBackground("bg", _bgCompound);
            // This needs the array to be non-null. An empty array means no swap ever happens.
            if (_bgCompoundFreeSpins.Length > 0)
            {
                _fsBackground = CreateBackground("fs_bg", _bgCompoundFreeSpins);
                _fsBackground.SetActive(false);
            }
        }
        else
        {
            _background = CreateBackground("bg", _bgSimple);
            if (_bgSimpleFreeSpins.Length > 0)
            {
                _fsBackground = CreateBackground("fs_bg", _bgSimpleFreeSpins);
                _fsBackground.SetActive(false);
            }
        }
    }

    void OnDestroy()
    {
        _slotMachine.OnStartFreeSpins -= OnStartFreeSpins;
        _slotMachine.OnBeforeFreeSpinsSummary -= OnBeforeFreeSpinsSummary;
        
        if (_background != null)
        {
            Destroy(_background);
        }

        if (_fsBackground != null)
        {
            Destroy(_fsBackground);
        }
    }

    private void OnStartFreeSpins(int numSpins)
    {
        // With no free-spins background, the normal one stays visible throughout.
        if (_fsBackground != null)
        {
            _fsBackground.SetActive(true);
            if (_background != null)
            {
                _background.SetActive(false);
            }
        }
    }

    private void OnBeforeFreeSpinsSummary(double freeSpinPayout)
    {
        // This undoes OnStartFreeSpins just before the free-spin summary.
        if (_fsBackground != null)
        {
            _fsBackground.SetActive(false);
            if (_background != null)
            {
                _background.SetActive(true);
            }
        }
    }

    private GameObject CreateBackground(string name, BackgroundPart[] parts)
    {
        GameObject bg = new GameObject(name);
        bg.transform.parent        = _slotMachine.transform;
        
        // Only the reel holder's local z is kept. A holder at (3, -1, 5) puts the background at
        // (0, 0, 5) in the slot machine's space.
        Vector3 baseLocalPosition  = _slotMachine._reelsHolder.localPosition;
        baseLocalPosition.x        = 0;
        baseLocalPosition.y        = 0;
        bg.transform.localPosition = baseLocalPosition;
        bg.transform.localScale    = _scale;
        bg.layer                   = Layers.reelsLayerMask;
        for (int i = 0; i < parts.Length; ++i)
        {
            BackgroundPart bp       = parts[i];
            // Children are named p0, p1 and so on, in array order.
            GameObject po           = new GameObject("p" + i);
            po.transform.parent     = bg.transform;
            po.transform.localPosition = bp._position;
            po.transform.localScale    = bp._scale;
            po.layer = Layers.reelsLayerMask;
            
            // A part with no _spriteU still yields an empty child, positioned and scaled but not
            // rendered here.
            if (bp._spriteU != null)
            {
                SpriteRenderer sr = po.AddComponent<SpriteRenderer>();
                sr.sprite = bp._spriteU;
            }
        }

        return bg;
    }
}
