/*
 * Caches the transform and, if _width is zero, derives it from mesh width times x scale.
 */
using UnityEngine;

public class TileableGround : MonoBehaviour
{
    public float _width;
    public Transform _t;

    void Awake()
    {
        _t = transform;

        if (_width == 0f)
        {
            _width = this.GetComponent<MeshFilter>().mesh.bounds.size.x * _t.localScale.x;
        }
    }
}
