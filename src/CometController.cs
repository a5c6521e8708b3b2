using DG.Tweening;
using UnityEngine;

/// <summary>
/// The comet of a bonus symbol: it flies in with its trail onto the symbol, and explodes when the
/// symbol stops in sight.
/// </summary>
public class CometController : MonoBehaviour
{
    public ParticleSystem _trail;
    public ParticleSystem _explosion;
    public Vector3 _startOffset = new Vector3(0f, 300f, 0f);

    private Tweener _flight;

    public void Animate(float time)
    {
        Transform t = transform;
        t.localPosition = _startOffset;
        _trail.Play();
        _flight = t.DOLocalMove(Vector3.zero, time);
    }

    public void Explode()
    {
        if (_flight != null)
        {
            _flight.Kill();
            _flight = null;
        }
        transform.localPosition = Vector3.zero;
        _trail.Stop();
        _explosion.Play();
        Destroy(gameObject, _explosion.duration);
    }
}
