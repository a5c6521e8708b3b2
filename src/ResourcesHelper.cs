using UnityEngine;

public static class ResourcesHelper
{
    private const string UNLOCK_TITLES_FOLDER = "UnlockTitles/";

    /// <summary>
    /// The title art of a theme, shown when the theme unlocks: Resources/UnlockTitles/themeId.
    /// </summary>
    public static Sprite LoadUnlockTitle(string themeId)
    {
        return Resources.Load<Sprite>(UNLOCK_TITLES_FOLDER + themeId);
    }
}
