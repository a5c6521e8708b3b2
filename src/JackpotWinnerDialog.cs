using UnityEngine;

/// <summary>
/// The window that tells the player they won a progressive jackpot (or the daily wheel's), with
/// the amount. The reels wait for it while _blockReels is set; closing it lets them go.
/// </summary>
public class JackpotWinnerDialog : FullScreenWindow
{
    public static bool _blockReels;

    public TextBoxProxy _amountText;

    [HideInInspector]
    public string _tournamentKey;
    [HideInInspector]
    public bool _isDailyWheel;
    [HideInInspector]
    public long _coinAmount;

    public override void Start()
    {
        base.Start();

        double amount = _isDailyWheel ? _coinAmount : JackpotCounterManager.instance.GetWin(_tournamentKey);
        _amountText.text = amount.ToString("N0");
        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._jackpotWinner);

        DoneLoading();
    }

    protected override void BeforeClose()
    {
        base.BeforeClose();
        _blockReels = false;
    }
}
