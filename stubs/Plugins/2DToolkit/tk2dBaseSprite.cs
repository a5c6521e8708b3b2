// Stand-in for 2D Toolkit's sprites (tk2dBaseSprite, tk2dSprite, tk2dSlicedSprite, tk2dTiledSprite): views
// that hold their sprite, colour, scale and size and report them back; nothing is drawn.
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class tk2dBaseSprite : MonoBehaviour
{
    public enum Anchor
    {
        LowerLeft, LowerCenter, LowerRight,
        MiddleLeft, MiddleCenter, MiddleRight,
        UpperLeft, UpperCenter, UpperRight
    }

    [SerializeField] protected tk2dSpriteCollectionData _collection;
    [SerializeField] protected int _spriteId;
    [SerializeField] Color _color = Color.white;
    [SerializeField] Vector3 _scale = Vector3.one;

    public Color color
    {
        get { return _color; }
        set { _color = value; }
    }

    public Vector3 scale
    {
        get { return _scale; }
        set { _scale = value; }
    }

    /// <summary>
    /// The definition the sprite shows; a missing collection or sprite shows blank art of no size.
    /// </summary>
    public tk2dSpriteDefinition GetCurrentSpriteDef()
    {
        if (_collection != null && _collection.spriteDefinitions != null && _spriteId >= 0 && _spriteId < _collection.spriteDefinitions.Length)
        {
            return _collection.spriteDefinitions[_spriteId];
        }
        return new tk2dSpriteDefinition();
    }
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dSlicedSprite : tk2dBaseSprite
{
    [SerializeField] Vector2 _dimensions = new Vector2(50, 50);

    /// <summary>
    /// Width and height of the sliced sprite in pixels.
    /// </summary>
    public Vector2 dimensions
    {
        get { return _dimensions; }
        set { _dimensions = value; }
    }
}

public class tk2dTiledSprite : tk2dBaseSprite
{
    [SerializeField] Vector2 _dimensions = new Vector2(50, 50);

    /// <summary>
    /// Width and height of the tiled area in pixels.
    /// </summary>
    public Vector2 dimensions
    {
        get { return _dimensions; }
        set { _dimensions = value; }
    }
}
