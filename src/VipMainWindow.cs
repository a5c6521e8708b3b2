/*
 * Fills the VIP window once on Start from Brain's VIP model: a badge for the player's level, the
 * points still needed or a max-level label, and one benefits row per level. Awake sets the static
 * instance before the base Awake runs.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// The VIP window: the player's level and the points still needed for the next one, and a row of
/// benefits for every level.
/// </summary>
public class VipMainWindow : FullScreenWindow
{
    public static VipMainWindow instance;

    public VipLevelInfoPrefab _levelInfoPrefab;
    public Transform _levelInfoRoot;
    public VipLevelBadge _currentLevelBadge;
    public TextMeshProUGUI _pointsToNextLevelText;

    public override void Awake()
    {
        instance = this;
        base.Awake();
    }

    public override void Start()
    {
        base.Start();

        VipManagerModel model = Brain.instance._vipManagerModel;
        int level = model.GetCurrentLevel();
        int maxLevel = model.GetMaxLevel();

        if (_currentLevelBadge != null)
        {
            _currentLevelBadge.SetVipLevelBadge(level);
        }

        if (level == maxLevel)
        {
            _pointsToNextLevelText.text = "MAX LEVEL";
        }
        else
        {
            // The next step's width minus the points held within the current level. For example, a
            // step of 500 with 120 held shows "380 to next VIP level".
            _pointsToNextLevelText.text = (model.GetPointsForNextLevel() - model.GetCurrentPointsForLevel()).ToString("N0") + " to next VIP level";
        }

        if (_levelInfoPrefab != null)
        {
            // The loop runs from level 0 up to maxLevel inclusive. With an empty VIP table,
            // GetMaxLevel gives 0, so one row is still built.
            for (int i = 0; i <= maxLevel; i++)
            {
                VipLevelInfoPrefab row = Instantiate(_levelInfoPrefab);
                row.transform.SetParent(_levelInfoRoot, false);
                row.SetVipLevelInfoPrefab(model, VipManagerView.instance.GetBigSpriteForVipLevel(i), i);
            }
        }

        DoneLoading();
    }
}
