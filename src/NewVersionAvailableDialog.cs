/// <summary>
/// Tells the player that a newer version is in the store. No view holds it (see the README): UiManager
/// only asks whether one shows.
/// </summary>
public class NewVersionAvailableDialog : FullScreenWindow
{
    public static NewVersionAvailableDialog instance;
}
