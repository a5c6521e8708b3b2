/// <summary>
/// What requested a download; PromoShow comes after DownloadRequestSourceCount.
/// </summary>
public enum DownloadRequestSource
{
    SlotMachine,
    PromoDownload,
    ThemeSelector,
    Retry,
    TournamentsLobby,
    TournamentsHistory,
    TournamentsResults,
    Dummy,
    DownloadRequestSourceCount,
    PromoShow
}
