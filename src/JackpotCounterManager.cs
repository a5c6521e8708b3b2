using System.Collections.Generic;

/// <summary>
/// The progressive jackpots by key: the amount to show is the jackpot's prize pool less what was
/// won from it here since the pool was sent. Counters set for a key follow it.
/// </summary>
public class JackpotCounterManager
{
    private static JackpotCounterManager _instance;

    public static JackpotCounterManager instance
    {
        get { return _instance ?? (_instance = new JackpotCounterManager()); }
    }

    private readonly Dictionary<string, double> _won = new Dictionary<string, double>();
    private readonly Dictionary<string, double> _lastWin = new Dictionary<string, double>();
    private readonly Dictionary<string, JackpotCounter> _counters = new Dictionary<string, JackpotCounter>();

    public double GetCounterShowAmount(string key)
    {
        Tournament data = TournamentDataManager._data;
        double pool = data != null && data.key == key ? data.prizePool : 0d;
        double won;
        _won.TryGetValue(key, out won);
        return pool > won ? pool - won : 0d;
    }

    public void SetCounter(string key, JackpotCounter counter)
    {
        _counters[key] = counter;
        counter._key = key;
        counter.SetAmount(GetCounterShowAmount(key), 0);
    }

    public void SetWin(string key, double amount)
    {
        double won;
        _won.TryGetValue(key, out won);
        _won[key] = won + amount;
        _lastWin[key] = amount;

        JackpotCounter counter;
        if (_counters.TryGetValue(key, out counter) && counter != null)
        {
            counter.SetAmount(GetCounterShowAmount(key), 0);
        }
    }

    /// <summary>
    /// The last amount won from the jackpot.
    /// </summary>
    public double GetWin(string key)
    {
        double won;
        return _lastWin.TryGetValue(key, out won) ? won : 0d;
    }
}
