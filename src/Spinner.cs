using UnityEngine;

/// <summary>
/// The busy indicator shown while a purchase is in progress; it turns while active, in the look
/// that the game settings choose.
/// </summary>
public class Spinner : MonoBehaviour
{
    public enum Style
    {
        Default,
        Light
    }

    /// <summary>
    /// One look per style, in the order of Style.
    /// </summary>
    public GameObject[] _styles;
    public Transform _rotating;
    public float _degreesPerSecond = 360f;

    public void SetStyle(Style style)
    {
        for (int i = 0; i < _styles.Length; ++i)
        {
            _styles[i].SetActive(i == (int)style);
        }
    }

    private void Update()
    {
        if (_rotating != null)
        {
            _rotating.Rotate(0f, 0f, -_degreesPerSecond * Time.deltaTime);
        }
    }
}
