using UnityEngine;

/// <summary>
/// The camera that shows 3D reels, for mapping a symbol's place onto the screen. No machine of this
/// game has 3D reels (see the README).
/// </summary>
public class Reels3dCamera : MonoBehaviour
{
    public static Reels3dCamera instance;

    public Camera _main;

    void Awake()
    {
        instance = this;
    }
}
