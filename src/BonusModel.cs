/// <summary>
/// The hourly bonus's timing: a bonus is ready BONUS_TIME seconds after the last one.
/// </summary>
public class BonusModel
{
    public const float BONUS_TIME = 3600f;

    public BonusModel(Brain brain)
    {
    }

    /// <summary>
    /// Seconds from one hourly bonus to the next.
    /// </summary>
    public static float GetBonusTime(Brain brain)
    {
        return BONUS_TIME;
    }
}
