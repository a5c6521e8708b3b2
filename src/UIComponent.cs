using UnityEngine;

/// <summary>
/// A piece of UI that keeps its transform, its object and the local position it started at, so
/// it can be moved away and brought back.
/// </summary>
public class UIComponent : MonoBehaviour
{
    [HideInInspector]
    public Transform _t;
    [HideInInspector]
    public GameObject _go;
    [HideInInspector]
    public Vector3 _startPosition;

    public virtual void Awake()
    {
        _t = transform;
        _go = gameObject;
        _startPosition = _t.localPosition;
    }
}
