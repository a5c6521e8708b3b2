using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A UI camera that always shows the UI's 1024 units of width: its height follows the screen's
/// shape, and the camera looks at the middle.
/// </summary>
public class FlexibleUICamera : MonoBehaviour
{
    public const float WIDTH = 1024f;

    /// <summary>
    /// The UI's height in units on this screen.
    /// </summary>
    public static float height = 768f;

    private static readonly List<FlexibleUICamera> _cameras = new List<FlexibleUICamera>();

    void Awake()
    {
        _cameras.Add(this);
        UpdateCamera();
    }

    void OnDestroy()
    {
        _cameras.Remove(this);
    }

    public static void ForceUpdateAll()
    {
        UpdateHeight();
        for (int i = 0; i < _cameras.Count; i++)
        {
            _cameras[i].UpdateCamera();
        }
    }

    private static void UpdateHeight()
    {
        if (Screen.width > 0)
        {
            height = WIDTH * Screen.height / Screen.width;
        }
    }

    private void UpdateCamera()
    {
        UpdateHeight();
        GetComponent<Camera>().orthographicSize = height / 2f;
        transform.localPosition = new Vector3(WIDTH / 2f, height / 2f, transform.localPosition.z);
    }
}
