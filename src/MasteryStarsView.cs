using UnityEngine;

/// <summary>
/// A machine's mastery stars: the stars of the level reached on that machine and the level's
/// name. Copies are put on the lobby cards; the machine's own view is instance, and shows the
/// machine being played. Each shows a new star as soon as it is won.
/// </summary>
public class MasteryStarsView : MonoBehaviour
{
    public static MasteryStarsView instance;

    /// <summary>
    /// The stars of a level, in order; as many show as the player has earned.
    /// </summary>
    public GameObject[] _stars;
    public TextBoxProxy _levelName;

    private string _themeId;

    /// <summary>
    /// The mastery stars screen has not been shown to this player yet.
    /// </summary>
    public bool _canBeShownFirstTime
    {
        get { return DataPersister.instance._data != null && !DataPersister.instance._data.masteryStarsShown; }
    }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    private void OnEnable()
    {
        MasteryStarsModel._onNewStar += Refresh;
        MasteryStarsModel.AddOnMasterStarsDataLoadedCallback(Refresh);
    }

    private void OnDisable()
    {
        MasteryStarsModel._onNewStar -= Refresh;
        MasteryStarsModel.RemoveOnMasterStarsDataLoadedCallback(Refresh);
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Makes this view a lobby card's stars for the theme; it shows them once the stars data is in.
    /// </summary>
    public void SetUpLobbyCardPrefab(string themeId)
    {
        if (instance == this)
        {
            instance = null;
        }

        _themeId = themeId;
        MasteryStarsModel.RemoveOnMasterStarsDataLoadedCallback(Refresh);
        MasteryStarsModel.AddOnMasterStarsDataLoadedCallback(Refresh);
    }

    private void Refresh()
    {
        string themeId = _themeId ?? (SlotMachine.instance != null ? SlotMachine.instance._themeId : null);
        if (themeId == null)
        {
            return;
        }

        int level = MasteryStarsModel.GetLevelForTheme(themeId);
        int stars = MasteryStarsModel.GetStarsInLevelForTheme(themeId);
        for (int i = 0; i < _stars.Length; ++i)
        {
            _stars[i].SetActive(i < stars);
        }
        _levelName.text = MasteryStarsModel.GetLevelName(level);
    }
}
