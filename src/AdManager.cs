using UnityEngine;

/// <summary>
/// Shows an interstitial ad after a losing spin when one is due. No ad service is rebuilt here
/// (see README), so no view holds one and instance stays null.
/// </summary>
public class AdManager : MonoBehaviour
{
    public static AdManager instance;

    public void PotentiallyShowAd()
    {
    }
}
