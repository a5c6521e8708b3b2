using UnityEngine;

/// <summary>
/// An object whose size others read: _dimensions, brought up to date from its rect by
/// UpdateValues (an object without a rect keeps the size it was given).
/// </summary>
public class SizedObject : MonoBehaviour
{
    public Vector2 _dimensions;

    public void UpdateValues()
    {
        RectTransform rect = transform as RectTransform;
        if (rect != null)
        {
            _dimensions = rect.rect.size;
        }
    }
}
