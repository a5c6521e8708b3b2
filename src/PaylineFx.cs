using UnityEngine;

/// <summary>
/// The particles that run along a payline as it is drawn, and the line's material and tint.
/// </summary>
public class PaylineFx : MonoBehaviour
{
    public ParticleSystem _fx;
    public float _emissionRate = 50f;
    public Material _lineMaterial;
    public Color _lineTint = Color.white;

    private Transform __t;

    public Transform _t
    {
        get
        {
            if (__t == null)
            {
                __t = transform;
            }
            return __t;
        }
    }

    /// <summary>
    /// No new particles: the ones flying fade out.
    /// </summary>
    public void Simplify()
    {
        _fx.emissionRate = 0f;
        _fx.Stop();
    }

    public void Colorize(Color color)
    {
        _fx.startColor = color;
    }
}
