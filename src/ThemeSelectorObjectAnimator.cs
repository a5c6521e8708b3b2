using UnityEngine;
using DG.Tweening;

/// <summary>
/// On a lobby tile: the short animation played when the player enters its machine, a bounce of
/// the tile and, when set, the entering animation that covers the way into the machine.
/// </summary>
public class ThemeSelectorObjectAnimator : MonoBehaviour
{
    public ThemeSelectorAnimation _enterAnimationPrefab;
    public float _punch = 0.1f;
    public float _punchTime = 0.3f;

    public void PlayShortAnimation(SlotMachineLobbyConfig theme)
    {
        transform.DOPunchScale(Vector3.one * _punch, _punchTime);

        if (_enterAnimationPrefab != null)
        {
            ThemeSelectorAnimation animation = Instantiate(_enterAnimationPrefab);
            animation.name = "enter " + theme._id;
            animation.transform.SetParent(transform.root, false);
        }
    }
}
