using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Skins chosen for a symbol's animations, such as the wild's look for a free spins option: given
/// to the symbol's animations on the reels now and to those attached later.
/// </summary>
public class SymbolAnimationSkinOverrides : MonoBehaviour
{
    public static SymbolAnimationSkinOverrides instance;

    private readonly Dictionary<SymbolValue, string> _skins = new Dictionary<SymbolValue, string>();

    void Awake()
    {
        instance = this;
    }

    public void SetSkin(SymbolValue symbol, string skin)
    {
        _skins[symbol] = skin;
        foreach (SymbolAnimation anim in FindObjectsOfType<SymbolAnimation>())
        {
            if (anim._symbolValue == symbol)
            {
                anim.SetSkin(skin);
            }
        }
    }

    public string GetSkin(SymbolValue symbol)
    {
        string skin;
        return _skins.TryGetValue(symbol, out skin) ? skin : null;
    }
}
