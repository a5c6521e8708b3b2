/*
 * Chooses whether a scripted animation uses global or local coordinates.
 */
using System;
using UnityEngine;

[Serializable]
public enum FCScriptAnimCoordinatesType
{
    Global,
    Local
}
