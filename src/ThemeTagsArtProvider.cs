using UnityEngine;

/// <summary>
/// Holds the art of the lobby card tags and the mastery stars view; the lobby puts one under
/// itself at start.
/// </summary>
public class ThemeTagsArtProvider : MonoBehaviour
{
    public static ThemeTagsArtProvider instance;

    public ThemeSelectorTags.ThemeSelectorTagArt[] _tags;
    public bool _alwaysShowMasterStars;
    public MasteryStarsView _masterStarsPrefab;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public ThemeSelectorTags.ThemeSelectorTagArt GetTag(ThemeSelectorTags.TagType type)
    {
        foreach (ThemeSelectorTags.ThemeSelectorTagArt tag in _tags)
        {
            if (tag._type == type)
            {
                return tag;
            }
        }
        return null;
    }
}
