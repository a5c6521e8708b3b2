/// <summary>
/// Once the game is loaded (Brain), the slot machines that come as downloads are fetched in the
/// background, behind anything the player asks for, so they open at once later.
/// </summary>
public static class BackgroundThemeDownloader
{
    private const int BACKGROUND_PRIORITY = -1;

    public static void Start()
    {
        DownloadManager downloads = DownloadManager.instance;
        if (downloads == null)
        {
            FC.Debug.LogWarning("BackgroundThemeDownloader: no DownloadManager");
            return;
        }

        foreach (SlotMachineLobbyConfig theme in GameSettings.instance._themes)
        {
            if (theme._DlSlot && !downloads.IsThemeDownloaded(theme._id))
            {
                downloads.DownloadTheme(theme._id, DownloadRequestSource.Dummy, null, BACKGROUND_PRIORITY);
            }
        }
    }
}
