/// <summary>
/// Round rules of the progressive pick bonus. The admin panel's forced bonus win with a non-zero
/// argument sets _fullGameTrigger, asking that the next progressive pick round play out in full.
/// </summary>
public class ProgressivePickGameModel
{
    public static bool _fullGameTrigger = false;
}
