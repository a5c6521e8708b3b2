/// <summary>
/// The server's promos for the player (JSON): the list PromoManager.GotNewPromos schedules.
/// </summary>
public class PromoResponse
{
    public PromoInfo[] promos;
}
