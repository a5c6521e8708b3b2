/// <summary>
/// Category names for tracking events; the names are lowercase, so ToString gives lowercase text.
/// </summary>
public enum TrackingEventCategory
{
    ftue,
    session,
    play,
    channel,
    purchase,
    spend,
    collect,
    debug,
    settings,
    dialog,
    audio,
    voiceover,
    tournament,
    facebook,
    dynamic_tuning,
    ads,
    free,
    send,
    vip,
    attribution,
    feature,
    iap
}
