/*
 * Wraps a uGUI Button as an on/off check. Each click flips _Enabled, which shows or hides _mark
 * and raises OnStateChanged only when the value actually changes.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class uGUIToggleControl : MonoBehaviour
{
    public GameObject _mark;
    public bool _on = true;

    public event Action<bool> OnStateChanged;

    public bool _Enabled
    {
        get { return _on; }
        set
        {
            if (_on == value)
                return;
            _on = value;
            _mark.SetActive(value);

            if (OnStateChanged != null)
                OnStateChanged(value);
        }
    }

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(() => OnClick());
        // Runs once right after subscribing to clicks. With the default _on of true, the control
        // starts off, the mark is hidden, and OnStateChanged is raised with false for any
        // subscribers already attached.
        OnClick();
    }

    private void OnClick()
    {
        _Enabled = !_Enabled;
    }
}
