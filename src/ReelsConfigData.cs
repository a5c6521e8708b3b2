using UnityEngine;

/// <summary>
/// The reel layouts of the game (a view loaded at start from GameSettings._footprint.reelsConfigData);
/// themes look theirs up by id.
/// </summary>
public class ReelsConfigData : MonoBehaviour
{
    public static ReelsConfigData instance;

    public ReelsConfig[] _configs;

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

    public ReelsConfig GetConfig(ReelsConfig.ReelsConfiguration id)
    {
        for (int i = 0; i < _configs.Length; i++)
        {
            if (_configs[i]._id == id)
            {
                return _configs[i];
            }
        }

        FC.Debug.LogError("ReelsConfigData: no reels config for " + id);
        return null;
    }
}
