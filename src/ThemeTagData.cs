/// <summary>
/// A theme's tags as the tuning data overrides them, kept by the lobby per theme id.
/// </summary>
public class ThemeTagData
{
    public ThemeSelectorTags.TagType _primary;
    public ThemeSelectorTags.TagType _secondary;

    public ThemeTagData(int primary, int secondary)
    {
        _primary = (ThemeSelectorTags.TagType)primary;
        _secondary = (ThemeSelectorTags.TagType)secondary;
    }
}
