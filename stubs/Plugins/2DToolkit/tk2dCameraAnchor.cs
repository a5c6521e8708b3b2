// Stand-in for 2D Toolkit's tk2dCameraAnchor: each frame it places its object at a corner, edge or centre of
// the visible area of its camera.
using UnityEngine;

public class tk2dCameraAnchor : MonoBehaviour
{
    [SerializeField] Camera _anchorCamera;
    [SerializeField] tk2dBaseSprite.Anchor _anchorPoint = tk2dBaseSprite.Anchor.UpperLeft;
    [SerializeField] Vector2 _anchorOffsetPixels;

    public Camera AnchorCamera
    {
        get { return _anchorCamera; }
        set { _anchorCamera = value; }
    }

    /// <summary>
    /// The visible area is the tk2d camera's ScreenExtents, or the screen in pixels for a plain camera;
    /// the anchor keeps its own depth.
    /// </summary>
    void LateUpdate()
    {
        if (_anchorCamera == null)
        {
            return;
        }
        tk2dCamera tk2dCam = _anchorCamera.GetComponent<tk2dCamera>();
        Rect area = tk2dCam != null ? tk2dCam.ScreenExtents : new Rect(0, 0, Screen.width, Screen.height);
        int column = (int)_anchorPoint % 3;
        int row = (int)_anchorPoint / 3;
        float x = area.xMin + area.width * 0.5f * column + _anchorOffsetPixels.x;
        float y = area.yMin + area.height * 0.5f * row + _anchorOffsetPixels.y;
        Vector3 cameraPosition = _anchorCamera.transform.position;
        transform.position = new Vector3(cameraPosition.x + x, cameraPosition.y + y, transform.position.z);
    }
}
