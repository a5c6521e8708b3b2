/// <summary>
/// Shown when the player enters a tournament with a bet ante: the ante added to each bet and the
/// minimum bet that plays for the prize.
/// </summary>
public class TournamentBetInterstitial : FullScreenWindow
{
    public static TournamentBetInterstitial instance = null;

    public TextBoxProxy _titleText;
    public TextBoxProxy _anteText;
    public TextBoxProxy _minBetText;

    public override void Awake()
    {
        base.Awake();
        instance = this;
    }

    public override void Start()
    {
        base.Start();

        Tournament tournament = TournamentDataManager._data;
        if (tournament != null)
        {
            double minBet = TournamentDataManager.instance.GetMinBetAmount();
            _titleText.text = tournament.displayName;
            _anteText.text = string.Format("A {0} ante is added to every bet.", tournament.betAnte.ToString("P0"));
            _minBetText.text = string.Format("Bet {0} or more to play for the {1}.", (minBet + TournamentDataManager.instance.GetBetAnteAmount(minBet, true)).ToString("N0"), tournament.progressive ? "jackpot" : "prizes");
        }

        DoneLoading();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        if (instance == this)
        {
            instance = null;
        }
    }
}
