using UnityEngine;

/// <summary>
/// The mask over a reel's visible rows: symbols outside it are clipped.
/// </summary>
public class ReelMask : MonoBehaviour
{
    public Transform _mask;

    private Vector2 _size;

    public void CreateMask(float width, float height)
    {
        _size = new Vector2(width, height);
        ResetMask();
    }

    /// <summary>
    /// Puts the mask back to the size it was made with.
    /// </summary>
    public void ResetMask()
    {
        _mask.localScale = new Vector3(_size.x, _size.y, 1f);
        _mask.localPosition = Vector3.zero;
    }
}
