/*
 * Serialized settings for one spin segment: its time, movement, effects, sounds, conditions and
 * cut options.
 */
using UnityEngine;

[System.Serializable]
public class ReelSpinBlock : MonoBehaviour
{
    public float _time;
    public ReelSpinMovement _movement;
    public ReelSpinVFXConfiguration[] _vfxConfigs;
    public ReelSpinSFX[] _sfx;
    public ReelSpinConditionBlock[] _conditions;
    public bool _cut;
    public float _cutTime;
    public bool _useThemeSpecificOverride;
    public ReelSpinMovementConfiguration _configOverride;

    /// <summary>
    /// A block counts as cutting when _cut is set or a positive _cutTime is given.
    /// </summary>
    public bool HasCut()
    {
        return _cut || _cutTime > 0f;
    }
}
