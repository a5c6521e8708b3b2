// Stand-in for 2D Toolkit's tk2dUIScrollableArea: a list area whose Value (0 to 1) scrolls its content
// container across the part of the content that does not fit in the visible area.
using UnityEngine;

public class tk2dUIScrollableArea : MonoBehaviour
{
    public enum Axes { XAxis, YAxis }

    public GameObject contentContainer;
    public Axes scrollAxes = Axes.YAxis;
    [SerializeField] float _contentLength;
    [SerializeField] float _visibleAreaLength = 100f;
    float _value;

    /// <summary>
    /// Length of the whole content along the scroll axis.
    /// </summary>
    public float ContentLength
    {
        get { return _contentLength; }
        set { _contentLength = value; }
    }

    /// <summary>
    /// Length of the visible area along the scroll axis.
    /// </summary>
    public float VisibleAreaLength
    {
        get { return _visibleAreaLength; }
        set { _visibleAreaLength = value; }
    }

    /// <summary>
    /// Scroll position from 0 (start) to 1 (end), clamped; a change scrolls through OnScrollMethod.
    /// </summary>
    public float Value
    {
        get { return _value; }
        set
        {
            float clamped = Mathf.Clamp01(value);
            if (clamped != _value)
            {
                _value = clamped;
                OnScrollMethod();
            }
        }
    }

    /// <summary>
    /// Moves the content container to the scroll position: left along x, up along y. For example a
    /// content of 1000 in a visible area of 600 at Value 0.5 is moved by 200.
    /// </summary>
    protected virtual void OnScrollMethod()
    {
        if (contentContainer == null)
        {
            return;
        }
        float offset = _value * Mathf.Max(0f, _contentLength - _visibleAreaLength);
        Transform t = contentContainer.transform;
        Vector3 pos = t.localPosition;
        if (scrollAxes == Axes.XAxis)
        {
            pos.x = -offset;
        }
        else
        {
            pos.y = offset;
        }
        t.localPosition = pos;
    }
}
