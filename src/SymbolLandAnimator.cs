using UnityEngine;

/// <summary>
/// One landing animation on a symbol: it plays for its duration and then goes away.
/// </summary>
public class SymbolLandAnimator : MonoBehaviour
{
    public float _duration = 1f;

    void Start()
    {
        Destroy(gameObject, _duration);
    }
}
