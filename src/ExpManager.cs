using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The experience bar: it fills as experience comes in (some of it flying in as stars), and when
/// the player has gone up a level it fills up, holds, and starts again from the new level. It is
/// the view of Brain's ExpManagerModel.
/// </summary>
public class ExpManager : MonoBehaviour
{
    public static ExpManager instance;

    public Image _bar;
    public TextBoxProxy _levelText;
    public Transform _starPrefab;
    public Transform _starTarget;
    public float _fillSpeed = 1f;
    public float _levelUpHoldTime = 1f;
    public float _starFlyTime = 0.6f;
    public int _minStars = 3;
    public int _maxStars = 10;

    /// <summary>
    /// Where experience stars fly from unless a call says otherwise (the spin button).
    /// </summary>
    [HideInInspector]
    public Transform _starSpewOrigin;

    private ExpManagerModel _model;
    private bool _synced;
    private int _shownLevel;
    private double _shownExp;
    private double _targetExp;
    private float _levelUpHeld;

    /// <summary>
    /// The experience the bar still shows as needed for the next level.
    /// </summary>
    public double _nextExpAmountView
    {
        get { return _model.GetExpForLevel(_shownLevel) - _targetExp; }
    }

    void Awake()
    {
        instance = this;
        _model = Brain.instance._xp ?? new ExpManagerModel(Brain.instance);
        _model._view = this;
        // Loaded, replaced (a cloud save) or reset data: the bar shows it as it is, with no level-up.
        DataPersister.instance.AddOnDataLoadedCallback(OnDataLoaded);
    }

    void OnDestroy()
    {
        if (DataPersister.instance != null)
        {
            DataPersister.instance.RemoveOnDataLoadedCallback(OnDataLoaded);
        }
    }

    private void OnDataLoaded(PersistedData data)
    {
        ResetBar(true);
    }

    /// <summary>
    /// True from the model's level up until the bar has shown it.
    /// </summary>
    public bool IsLevelingUp()
    {
        return _synced && _shownLevel < _model._expLevel;
    }

    public void AddExperienceToView(double xp)
    {
        _targetExp += xp;
    }

    /// <summary>
    /// Stars fly from the transform to the bar, more of them for a larger amount (0 to 1); the
    /// experience shows as they land, though the model does not get it.
    /// </summary>
    public void AddFakeExperienceWithSpewingStars(double xp, Transform from, float amount)
    {
        int stars = Mathf.Max(1, Mathf.RoundToInt(Mathf.Lerp(_minStars, _maxStars, amount)));
        Transform origin = from != null ? from : _starSpewOrigin;
        for (int i = 0; i < stars; i++)
        {
            StartCoroutine(StarCor(origin.position, xp / stars, i * 0.05f));
        }
    }

    private IEnumerator StarCor(Vector3 from, double xp, float delay)
    {
        yield return new WaitForSeconds(delay);

        Transform star = Instantiate(_starPrefab, transform);
        star.gameObject.SetActive(true);
        star.position = from;
        Transform target = _starTarget != null ? _starTarget : transform;
        yield return star.DOMove(target.position, _starFlyTime).WaitForCompletion();

        Destroy(star.gameObject);
        AddExperienceToView(xp);
        AudioPlayer.instance.PlayRandomSoundEffect(AudioPlayer.instance._globalAudio._starAccent);
    }

    /// <summary>
    /// The bar shows the model's level and experience, at once or filling to it.
    /// </summary>
    public void ResetBar(bool immediately)
    {
        _shownLevel = _model._expLevel;
        _targetExp = _model._expAmount;
        if (immediately)
        {
            _shownExp = _targetExp;
        }
        _levelUpHeld = 0f;
        _synced = true;
        UpdateView();
    }

    /// <summary>
    /// The bar moved to another place on screen: whatever it was animating is done at once.
    /// </summary>
    public void OnReParent()
    {
        StopAllCoroutines();
        if (_model.PersistedDataLoaded())
        {
            ResetBar(true);
        }
    }

    void Update()
    {
        if (!_model.PersistedDataLoaded())
        {
            return;
        }
        if (!_synced)
        {
            ResetBar(true);
        }

        double levelExp = _model.GetExpForLevel(_shownLevel);
        double step = levelExp * _fillSpeed * Time.deltaTime;

        if (_shownLevel < _model._expLevel)
        {
            _shownExp = System.Math.Min(levelExp, _shownExp + step);
            if (_shownExp >= levelExp)
            {
                _levelUpHeld += Time.deltaTime;
                if (_levelUpHeld >= _levelUpHoldTime)
                {
                    _levelUpHeld = 0f;
                    _targetExp -= levelExp;
                    _shownExp = 0;
                    _shownLevel++;
                }
            }
        }
        else if (_shownExp < _targetExp)
        {
            _shownExp = System.Math.Min(System.Math.Min(_targetExp, levelExp), _shownExp + step);
        }
        else if (_shownExp > _targetExp)
        {
            _shownExp = _targetExp;
        }

        UpdateView();
    }

    private void UpdateView()
    {
        double levelExp = _model.GetExpForLevel(_shownLevel);
        _bar.fillAmount = levelExp > 0 ? (float)(_shownExp / levelExp) : 0f;
        _levelText.text = _shownLevel.ToString();
    }
}
