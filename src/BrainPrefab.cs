/*
 * Holds a platform resolution reference that is set in the Inspector.
 */
using UnityEngine;

public class BrainPrefab : MonoBehaviour
{
  public PlatformResolutionPlatform _platformResolution;
}
