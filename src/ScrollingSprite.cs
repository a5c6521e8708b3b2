using UnityEngine;

/// <summary>
/// A reel's background, which scrolls with the reel and wraps around every sprite height.
/// </summary>
public class ScrollingSprite : MonoBehaviour
{
    public SpriteRenderer _renderer;

    private float _height;
    private float _offset;

    public void ApplySkin(Sprite sprite)
    {
        _renderer.sprite = sprite;
    }

    /// <summary>
    /// Starts scrolling from the top, wrapping at the sprite's height.
    /// </summary>
    public void Setup()
    {
        Sprite sprite = _renderer.sprite;
        _height = sprite != null && sprite.pixelsPerUnit > 0f ? sprite.rect.height / sprite.pixelsPerUnit : 0f;
        _offset = 0f;
        ApplyOffset();
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void ScrollBg(float distance)
    {
        _offset -= distance;
        if (_height > 0f)
        {
            _offset = Mathf.Repeat(_offset, _height);
        }
        ApplyOffset();
    }

    private void ApplyOffset()
    {
        Transform t = _renderer.transform;
        t.localPosition = new Vector3(t.localPosition.x, _offset, t.localPosition.z);
    }
}
