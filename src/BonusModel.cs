/// <summary>
/// The hourly bonus's timing: a bonus is ready every _bonusTime seconds after the last one.
/// </summary>
public class BonusModel
{
    public const float BONUS_TIME = 3600f;

    public float _bonusTime = BONUS_TIME;

    public BonusModel(Brain brain)
    {
    }

    /// <summary>
    /// Seconds from one hourly bonus to the next.
    /// </summary>
    public static float GetBonusTime(Brain brain)
    {
        return brain._bonusModel != null ? brain._bonusModel._bonusTime : BONUS_TIME;
    }
}
