// Stand-in for 2D Toolkit's tk2dCamera and tk2dSystem: the camera that maps its native resolution onto the
// screen (reporting the visible area as ScreenExtents) and the current asset platform.
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class tk2dCamera : MonoBehaviour
{
    static tk2dCamera _instance;

    public int nativeResolutionWidth = 1024;
    public int nativeResolutionHeight = 768;
    [SerializeField] float _zoomFactor = 1f;

    /// <summary>
    /// The first tk2d camera in the scene.
    /// </summary>
    public static tk2dCamera Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<tk2dCamera>();
            }
            return _instance;
        }
    }

    public float ZoomFactor
    {
        get { return _zoomFactor; }
        set { _zoomFactor = value; }
    }

    /// <summary>
    /// The visible area in camera units, relative to the camera's position. The native resolution is
    /// fitted to the screen's height and the width follows the screen's aspect, centred on the native
    /// area: at 1024x768 native, a 16:9 screen shows (-170.7, 0, 1365.3, 768). Zooming in shrinks it
    /// about its centre.
    /// </summary>
    public Rect ScreenExtents
    {
        get
        {
            float height = nativeResolutionHeight;
            float width = Screen.height > 0 ? Screen.width * height / Screen.height : nativeResolutionWidth;
            width /= _zoomFactor;
            height /= _zoomFactor;
            return new Rect((nativeResolutionWidth - width) * 0.5f, (nativeResolutionHeight - height) * 0.5f, width, height);
        }
    }
}

public static class tk2dSystem
{
    /// <summary>
    /// Name of the asset platform that sprite collections load ("1x", "2x").
    /// </summary>
    public static string CurrentPlatform { get; set; } = "";
}
