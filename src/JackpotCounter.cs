using UnityEngine;

/// <summary>
/// A progressive jackpot's amount on screen, counting to each new amount over the time it is given.
/// A counter the JackpotCounterManager knows by key follows that jackpot by itself.
/// </summary>
public class JackpotCounter : MonoBehaviour
{
    private const float REFRESH_TIME = 2f;

    public TextBoxProxy _text;
    public string _prefix = string.Empty;

    [HideInInspector]
    public string _key;

    private double _shown;
    private double _from;
    private double _target;
    private float _startTime;
    private float _time;
    private float _nextRefresh;

    public void SetAmount(double amount, int seconds)
    {
        _from = _shown;
        _target = amount;
        _startTime = Time.time;
        _time = seconds;
        if (seconds <= 0)
        {
            _shown = amount;
            UpdateText();
        }
    }

    public void AddToCounter(double amount, int seconds)
    {
        SetAmount(_target + amount, seconds);
    }

    void Update()
    {
        if (_key != null && Time.time >= _nextRefresh)
        {
            _nextRefresh = Time.time + REFRESH_TIME;
            double amount = JackpotCounterManager.instance.GetCounterShowAmount(_key);
            if (amount != _target)
            {
                SetAmount(amount, (int)REFRESH_TIME);
            }
        }

        if (_shown != _target)
        {
            float t = _time > 0f ? Mathf.Clamp01((Time.time - _startTime) / _time) : 1f;
            _shown = t >= 1f ? _target : _from + (_target - _from) * t;
            UpdateText();
        }
    }

    private void UpdateText()
    {
        _text.text = _prefix + _shown.ToString("N0");
    }
}
