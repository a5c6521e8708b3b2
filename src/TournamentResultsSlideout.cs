using System.Collections;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// The results of a finished tournament on the lights machines: slides in over the machine without
/// stopping play, shows the player's rank and prize for a few seconds, pays the prize and slides out.
/// </summary>
public class TournamentResultsSlideout : MonoBehaviour
{
    public static TournamentResultsSlideout instance = null;

    public RectTransform _panel;
    public Vector2 _shownPosition;
    public Vector2 _hiddenPosition;
    public float _showTime = 4f;
    public TextBoxProxy _rankText;
    public TextBoxProxy _prizeText;

    void Awake()
    {
        instance = this;
        _panel.anchoredPosition = _hiddenPosition;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public void SetData(TournamentUserScore data)
    {
        _rankText.text = HelperMethods.GetEndedRank(data.rank, false);
        _prizeText.text = data.prize.ToString("N0");
        StartCoroutine(ShowCor(data));
    }

    private IEnumerator ShowCor(TournamentUserScore data)
    {
        yield return _panel.DOAnchorPos(_shownPosition, 0.4f).SetEase(Ease.OutBack).WaitForCompletion();
        yield return new WaitForSeconds(_showTime);

        TournamentDataManager.instance.ClaimResults(data);
        yield return _panel.DOAnchorPos(_hiddenPosition, 0.3f).SetEase(Ease.InBack).WaitForCompletion();

        TournamentDataManager._showingResults = false;
        Destroy(gameObject);
    }
}
