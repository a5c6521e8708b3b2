// Stand-in for Unity's art assets Texture, Texture2D, Sprite, Mesh and Font: they hold their size, rect and
// bounds. The Resources loader makes a blank placeholder of each with the constructor and sets its name.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        [SerializeField] int _width;
        [SerializeField] int _height;

        internal Texture(int width, int height) { _width = width; _height = height; }

        public int width { get { return _width; } }
        public int height { get { return _height; } }
    }

    public sealed class Texture2D : Texture
    {
        /// <summary>A blank placeholder of 100 by 100 pixels.</summary>
        internal Texture2D() : base(100, 100) { }

        public Texture2D(int width, int height) : base(width, height) { }
    }

    public sealed class Sprite : Object
    {
        [SerializeField] Texture2D _texture;
        [SerializeField] Rect _rect;
        [SerializeField] float _pixelsPerUnit = 100f;

        /// <summary>A blank placeholder: the whole of a blank 100 by 100 pixel texture, 1 unit across.</summary>
        internal Sprite()
        {
            _texture = new Texture2D();
            _rect = new Rect(0f, 0f, _texture.width, _texture.height);
        }

        public Texture2D texture { get { return _texture; } }
        public Rect rect { get { return _rect; } }
        public float pixelsPerUnit { get { return _pixelsPerUnit; } }
    }

    public sealed class Mesh : Object
    {
        [SerializeField] Bounds _bounds;

        public Bounds bounds { get { return _bounds; } set { _bounds = value; } }
    }

    public sealed class Font : Object
    {
    }
}
