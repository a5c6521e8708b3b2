using UnityEngine;

/// <summary>
/// The art of the VIP levels: crown and border sprites and the colour of each level, and the
/// coloured level names and progress bar widths built from them. There is one while the game offers
/// VIP; the VIP parts of the windows look it up through instance.
/// </summary>
public class VipManagerView : MonoBehaviour
{
    public static VipManagerView instance;

    public Sprite[] _bigSprites;
    public Sprite[] _borderSprites;
    public Color[] _levelColors;

    void Awake()
    {
        instance = this;
    }

    public Sprite GetBigSpriteForVipLevel(int level)
    {
        return ForLevel(_bigSprites, level);
    }

    public Sprite GetBorderSprite(int level)
    {
        return ForLevel(_borderSprites, level);
    }

    public Color GetColorForLevel(int level)
    {
        return _levelColors == null || _levelColors.Length == 0 ? Color.white : ForLevel(_levelColors, level);
    }

    /// <summary>
    /// The level's colour as six hex digits (RRGGBB), for TextMeshPro colour tags.
    /// </summary>
    public string GetTextColorHexForLevel(int level)
    {
        Color32 c = GetColorForLevel(level);
        return string.Format("{0:X2}{1:X2}{2:X2}", c.r, c.g, c.b);
    }

    public string GetColoredNameForVipLevel(int level)
    {
        return string.Format("<#{0}>{1}</color>", GetTextColorHexForLevel(level), Brain.instance._vipManagerModel.GetNameForVipLevel(level).ToUpper());
    }

    /// <summary>
    /// The width of a progress bar filled to percent, never less than the settings' minimum fill so
    /// that a bar just started still shows.
    /// </summary>
    public float GetVIPProgressBarWidth(float maxWidth, float percent)
    {
        return maxWidth * Mathf.Clamp(percent, GameSettings.instance._minVipProgressBarFill, 1f);
    }

    /// <summary>
    /// Levels past the last entry use the last one.
    /// </summary>
    static T ForLevel<T>(T[] values, int level)
    {
        if (values == null || values.Length == 0)
        {
            return default(T);
        }
        return values[Mathf.Clamp(level, 0, values.Length - 1)];
    }
}
