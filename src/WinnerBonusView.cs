using System.Collections;
using UnityEngine;

/// <summary>
/// The winner bonus meter in the machine. WinnerBonusModel raises the flags as a spin ends:
/// _gotLevelUp when the spin moved the bonus up a level (the meter plays its level-up effect and
/// lowers it again), _gotReward when the bonus is won (the reward screen lowers it once it has paid).
/// </summary>
public class WinnerBonusView : MonoBehaviour
{
    public static bool _gotLevelUp;
    public static bool _gotReward;

    public GameObject _levelUpEffect;
    public float _levelUpTime = 1.5f;

    void Update()
    {
        if (_gotLevelUp)
        {
            _gotLevelUp = false;
            StopAllCoroutines();
            StartCoroutine(PlayLevelUp());
        }
    }

    IEnumerator PlayLevelUp()
    {
        _levelUpEffect.SetActive(true);
        yield return new WaitForSeconds(_levelUpTime);
        _levelUpEffect.SetActive(false);
    }
}
