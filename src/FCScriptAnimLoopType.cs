/*
 * How a scripted animation repeats: loop, back and forth, or once.
 */
using System;
using UnityEngine;

[Serializable]
public enum FCScriptAnimLoopType
{
    Loop,
    BackAndForth,
    OneTime
}
