/// <summary>
/// Change record naming the theme being unlocked.
/// </summary>
public class PersistedDataChangeInfoThemeUnlock : PersistedDataChangeInfoBase {
    public string _themeType;
}
