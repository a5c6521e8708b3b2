/// <summary>
/// Offered once, when the player first plays in a tournament as a guest: connecting to Facebook
/// puts the player's name in the standings; closing plays on as a guest.
/// </summary>
public class TournamentIdentityScreen : FullScreenWindow
{
    public override void Start()
    {
        base.Start();
        DoneLoading();
    }

    public void ConnectButtonOnClick()
    {
        LobbyBottomBar.instance.ConnectToFB("tournament");
        Hide(true);
    }
}
