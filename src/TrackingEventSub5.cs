/// <summary>
/// Lowercase, underscore-separated sub-values for tracking events, with none as the zero default;
/// ToString yields these names exactly as written.
/// </summary>
public enum TrackingEventSub5
{
    none,
    bet,
    win,
    big_win,
    bonus_game,
    scatter,
    scatter_coins,
    admin,
    bonus_game_pachinko,
    level_up,
    days,
    seen,
    play,
    close,
    facebook,
    sms,
    email,
    rate,
    tournament,
    reel,
    guest,
    end_tournament,
    free_gift_manager,
    background_update,
    gem,
    tournament_load_time,
    earn,
    blackjack,
    jackpot,
    progressive,
    age_selected
}
