/*
 * Spins this object about y by the ground's per-frame distance times _rotationSpeedMod, wrapped at
 * 360°, so it turns with the scrolling ground.
 */
using UnityEngine;

public class SkyDomeController : MonoBehaviour
{
    Transform _t;
    public float _rotationSpeedMod = 1f;

	void Awake ()
    {
        _t = transform;

        RunningAnimationController.instance._onGroundMoved += OnGroundMoved;
	}

    void OnGroundMoved(float distance)
    {
        float newRotation = (_t.localEulerAngles.y + (distance * _rotationSpeedMod)) % 360f;
        _t.localEulerAngles = new Vector3(_t.localEulerAngles.x, newRotation, _t.localEulerAngles.z);
    }
}
