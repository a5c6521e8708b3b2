using UnityEngine;

/// <summary>
/// Decides when a non-paying player is due an interstitial: after every _spinsBetweenAds spins
/// without a win, at most once per _minSecondsBetweenAds. The build has no ad network, so a due
/// ad is counted and logged.
/// </summary>
public class AdManager : MonoBehaviour
{
    public static AdManager instance;

    public int _spinsBetweenAds = 15;
    public float _minSecondsBetweenAds = 180f;

    [HideInInspector]
    public int _adsShown;

    private int _spinsSinceAd;
    private float _lastAdTime = float.MinValue;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public void PotentiallyShowAd()
    {
        if (Brain.instance.IsPayer())
        {
            return;
        }

        _spinsSinceAd++;
        if (_spinsSinceAd < _spinsBetweenAds || Time.time - _lastAdTime < _minSecondsBetweenAds)
        {
            return;
        }

        _spinsSinceAd = 0;
        _lastAdTime = Time.time;
        _adsShown++;
        FC.Debug.Log("AdManager: interstitial due (" + _adsShown + "), no ad network in this build");
    }
}
