using UnityEngine;

/// <summary>
/// The effect over three jackpot symbols; it stops when the next spin starts. Nothing in this game
/// shows one (the README says why).
/// </summary>
public class TripleJackpotSymbolEffect : MonoBehaviour
{
    public void StopAnimation()
    {
        foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
        {
            ps.Stop();
        }
        gameObject.SetActive(false);
    }
}
