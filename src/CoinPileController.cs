using UnityEngine;

/// <summary>
/// The pile of coins that bursts after a win, its coins flying to the credits: all at once, or
/// raining from the top for a while.
/// </summary>
public class CoinPileController : MonoBehaviour
{
    /// <summary>
    /// Seconds after the reels stop before the pile goes off.
    /// </summary>
    public float _delayTime = 0.3f;
    public ParticleSystem _burst;
    public ParticleSystem _rain;
    public Transform _attractor;

    public void SetTarget(Vector3 target)
    {
        _attractor.position = target;
    }

    public void Explode()
    {
        _burst.Play();
    }

    /// <summary>
    /// Rains coins from the top, one every interval seconds, for duration seconds.
    /// </summary>
    public void EmitTop(float duration, float interval)
    {
        _rain.emissionRate = interval > 0f ? 1f / interval : 0f;
        _rain.Play();
        CancelInvoke("StopRain");
        Invoke("StopRain", duration);
    }

    private void StopRain()
    {
        _rain.Stop();
    }
}
