// Stand-in for 2D Toolkit's sprite collections (tk2dSpriteCollectionData, tk2dSpriteDefinition): the list
// of sprites a collection holds, each with its name and bounds.
using System;
using UnityEngine;

public class tk2dSpriteCollectionData : MonoBehaviour
{
    public tk2dSpriteDefinition[] spriteDefinitions;
}

[Serializable]
public class tk2dSpriteDefinition
{
    public string name = "";
    public Vector3 boundsCenter;
    public Vector3 boundsSize;

    /// <summary>
    /// Local bounds of the sprite's mesh, in sprite units.
    /// </summary>
    public Bounds GetBounds()
    {
        return new Bounds(boundsCenter, boundsSize);
    }
}
