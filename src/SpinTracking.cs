using System;
using System.Collections.Generic;

/// <summary>
/// Sums up the spins in the current machine since the last send: paid spins and their bets, wins
/// (free and special spins add only their wins), the biggest win as a multiple of its bet, and the
/// feature wins (free spins, bonus games). SendAndReset uploads the summary as one play/spin event,
/// then the feature wins, and starts over; it runs when the machine closes or the game pauses.
/// </summary>
public class SpinTracking
{
    private ulong _spins;
    private double _totalBet;
    private ulong _wins;
    private double _totalWin;
    private double _biggestWinMultiple;
    private readonly List<TrackingEvent> _featureWins = new List<TrackingEvent>();

    public void Reset()
    {
        _spins = 0;
        _totalBet = 0;
        _wins = 0;
        _totalWin = 0;
        _biggestWinMultiple = 0;
        _featureWins.Clear();
    }

    public void AddSpinResult(float bet, SpinResultSummary summary)
    {
        _spins++;
        _totalBet += bet;
        AddWinFrequency(bet, summary._totalPayout);
    }

    public void AddWinFrequency(float bet, double win)
    {
        if (win <= 0)
        {
            return;
        }

        _wins++;
        _totalWin += win;
        if (bet > 0)
        {
            _biggestWinMultiple = Math.Max(_biggestWinMultiple, win / bet);
        }
    }

    public void AddFeatureWin(TrackingEvent featureWin)
    {
        _featureWins.Add(featureWin);
    }

    public void SendAndReset(string reason)
    {
        if (_spins > 0 || _wins > 0)
        {
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.play, TrackingEventType.spin)
            {
                spins = _spins,
                wins = _wins,
                coin_sink = (ulong)_totalBet,
                coin_source = (ulong)_totalWin,
                win_multiple = (ulong)_biggestWinMultiple,
                cnt = _spins,
                txt_val = reason
            }, true);
        }

        foreach (TrackingEvent featureWin in _featureWins)
        {
            TrackingEngine.UploadEvent(featureWin, true);
        }
        Reset();
    }
}
