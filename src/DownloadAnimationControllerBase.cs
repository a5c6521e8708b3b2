using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Put over a lobby tile while its machine downloads: the download's progress, an error, and the
/// unlock flourish when a locked machine is unlocked.
/// </summary>
public class DownloadAnimationControllerBase : MonoBehaviour
{
    public Image _progressFill;
    public TextBoxProxy _text;
    public GameObject _unlockEffect;

    [HideInInspector]
    public UITileNew _parentTile;

    private int _progress;

    /// <summary>
    /// Percent downloaded, 0 to 100.
    /// </summary>
    public int progress
    {
        get { return _progress; }
        set
        {
            _progress = value;
            _progressFill.fillAmount = value / 100f;
            _text.text = value + "%";
        }
    }

    public void AnimateOnUnlock()
    {
        _unlockEffect.SetActive(true);
        transform.DOPunchScale(Vector3.one * 0.2f, 0.4f);
    }

    public void ShowError(string message)
    {
        _progressFill.fillAmount = 0f;
        _text.text = message;
    }

    /// <summary>
    /// The tile takes the view away: its animations stop first.
    /// </summary>
    public void OnHide()
    {
        DOTween.Kill(transform);
        _unlockEffect.SetActive(false);
    }
}
