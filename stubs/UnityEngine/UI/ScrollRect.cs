// Stand-in for Unity's UnityEngine.UI.ScrollRect: holds the scroll velocity, deceleration and movement type
// that the code sets and reads back (nothing is dragged; the velocity stays as set).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }

        [SerializeField] MovementType _movementType = MovementType.Elastic;
        [SerializeField] float _decelerationRate = 0.135f;
        [NonSerialized] Vector2 _velocity;

        public MovementType movementType { get { return _movementType; } set { _movementType = value; } }
        public float decelerationRate { get { return _decelerationRate; } set { _decelerationRate = value; } }
        public Vector2 velocity { get { return _velocity; } set { _velocity = value; } }
    }
}
