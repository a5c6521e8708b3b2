// Stand-in for Unity's Collider, BoxCollider, Collider2D and BoxCollider2D: they hold their size and offset
// (nothing is simulated; taps on them are sent by the host as OnMouseDown-style messages).
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] bool _enabled = true;

        public bool enabled { get { return _enabled; } set { _enabled = value; } }
    }

    public sealed class BoxCollider : Collider
    {
        [SerializeField] Vector3 _center;
        [SerializeField] Vector3 _size = Vector3.one;

        public Vector3 center { get { return _center; } set { _center = value; } }
        public Vector3 size { get { return _size; } set { _size = value; } }
    }

    public class Collider2D : Behaviour
    {
        [SerializeField] Vector2 _offset;

        public Vector2 offset { get { return _offset; } set { _offset = value; } }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        [SerializeField] Vector2 _size = Vector2.one;

        public Vector2 size { get { return _size; } set { _size = value; } }
    }
}
