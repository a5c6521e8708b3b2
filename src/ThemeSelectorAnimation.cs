using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The animation that covers the way from the lobby into a machine. While it runs it is
/// _runningInstance, and the lobby hides only once it has played out.
/// </summary>
public class ThemeSelectorAnimation : MonoBehaviour
{
    public static ThemeSelectorAnimation _runningInstance;

    public float _duration = 1f;

    private Action _onDone;

    private void Awake()
    {
        _runningInstance = this;
    }

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(_duration);
        Finish();
    }

    private void OnDestroy()
    {
        if (_runningInstance == this)
        {
            _runningInstance = null;
        }
    }

    /// <summary>
    /// Runs cb when the animation has played out.
    /// </summary>
    public void OnMachineLoad(Action cb)
    {
        _onDone += cb;
    }

    private void Finish()
    {
        if (_runningInstance == this)
        {
            _runningInstance = null;
        }

        Action onDone = _onDone;
        _onDone = null;
        if (onDone != null)
        {
            onDone();
        }

        Destroy(gameObject);
    }
}
