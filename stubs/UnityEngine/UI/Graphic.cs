// Stand-in for Unity's UnityEngine.UI Graphic, MaskableGraphic and Image: they hold the colour, material,
// sprite and fill that the code sets (nothing is drawn); SetNativeSize sizes the rect to the sprite.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color _color = Color.white;
        [SerializeField] Material _material;
        [SerializeField] bool _raycastTarget = true;

        public virtual Color color { get { return _color; } set { _color = value; } }
        public virtual Material material { get { return _material; } set { _material = value; } }
        public virtual bool raycastTarget { get { return _raycastTarget; } set { _raycastTarget = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite _sprite;
        [SerializeField] float _fillAmount = 1f;

        public Sprite sprite { get { return _sprite; } set { _sprite = value; } }
        public float fillAmount { get { return _fillAmount; } set { _fillAmount = Mathf.Clamp01(value); } }

        /// <summary>Sizes the rect to the sprite's pixels (at the canvas' 100 pixels per unit).</summary>
        public void SetNativeSize()
        {
            RectTransform rt = rectTransform;
            if (_sprite == null || rt == null) return;
            rt.sizeDelta = _sprite.rect.size * (100f / _sprite.pixelsPerUnit);
        }
    }
}
