/*
 * Gives SymbolLandAnimation a symbol's landing prefab; it asks each container in turn and keeps
 * the first non-null answer.
 */
using System;
using UnityEngine;

/// <summary>
/// A machine's landing animations, one per symbol.
/// </summary>
public class SymbolLandAnimationContainer : MonoBehaviour
{
    [Serializable]
    public class Entry
    {
        public SymbolValue _symbol;
        public SymbolLandAnimator _animation;
    }

    public Entry[] _animations;

    public SymbolLandAnimator GetAnimation(SymbolValue symbol)
    {
        for (int i = 0; i < _animations.Length; i++)
        {
            // The first matching entry wins, so a later duplicate is never returned.
            if (_animations[i]._symbol == symbol)
            {
                return _animations[i]._animation;
            }
        }
        return null;
    }
}
