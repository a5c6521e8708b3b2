using UnityEngine;
using DG.Tweening;

/// <summary>
/// The loading screen over the lobby while the game boots: once loading is complete it fades
/// away, the lobby's entering animations play, and it removes itself.
/// </summary>
public class LoadingBackgroundController : MonoBehaviour
{
    public static LoadingBackgroundController _instance;

    public CanvasGroup _group;
    public float _fadeTime = 1f;

    private void Awake()
    {
        _instance = this;
    }

    private void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    public void LoadingComplete()
    {
        _group.blocksRaycasts = false;
        DOTween.To(() => _group.alpha, x => _group.alpha = x, 0f, _fadeTime).OnComplete(() =>
        {
            UiManager.instance.PlayGameLoadedAnimations();
            Destroy(gameObject);
        });
    }
}
