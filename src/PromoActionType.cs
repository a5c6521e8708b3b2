/// <summary>
/// Promo actions: None is 0 and ThemeUnlock is explicitly 4.
/// </summary>
public enum PromoActionType
{
    None = 0,
    ThemeUnlock = 4
}
