using UnityEngine;

/// <summary>
/// The animated frame around a winning symbol: it plays from its start on each pulse and goes away
/// when stopped.
/// </summary>
public class FrameAnimation : MonoBehaviour
{
    public Animator _animator;
    public string _trigger = "Play";

    public void Restart()
    {
        gameObject.SetActive(true);
        _animator.SetTrigger(_trigger);
    }

    public void Stop()
    {
        gameObject.SetActive(false);
    }
}
