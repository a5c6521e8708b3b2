using UnityEngine;

/// <summary>
/// Keeps an off-screen symbol camera lined up with its symbol while the reels holder moves or
/// scales, as OffScreenCameras placed it: the x of the symbol, the y of the middle symbol when set.
/// </summary>
public class OffScreenCameraUpdatePosition : MonoBehaviour
{
    [HideInInspector]
    public Vector3 _offScreenSymbol;
    [HideInInspector]
    public Vector3 _cameraOffset;
    [HideInInspector]
    public Transform _midSymbol;
    [HideInInspector]
    public Transform _symbol;

    void LateUpdate()
    {
        if (_symbol == null)
        {
            return;
        }

        Transform yFrom = _midSymbol != null ? _midSymbol : _symbol;
        transform.position = _offScreenSymbol + new Vector3(-_symbol.position.x, -yFrom.position.y, -1750f) + _cameraOffset;
    }
}
