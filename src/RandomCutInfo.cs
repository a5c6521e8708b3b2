using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds the random cut points for one reel's spin, drawn without repeats from a shuffle bag of
/// evenly spaced times.
/// </summary>
public class RandomCutInfo
{
    public string _name;
    public bool _randomizeCut;
    public bool _randomizeCutSet;
    public List<float> _cutTimes;
    public URandom.ShuffleBagCollection<float> _cutShuffleBag;
    public int _numCuts;
    public int _cutCounter;
    public int _masterReelId;
    public float _currentCutTime;
    public float _lowestPayoutCutTime;
    public static readonly int MAX_NUM_RANDOM_CUTS = 30; // Arbitrary number - don't want to do too many checks or the fake out will be too long

    public RandomCutInfo(string name, ReelSpinInfo info, int reelId)
    {
        _masterReelId = reelId;
        _name = name;
        _cutCounter = 0;

        // Calculate how often we can cut based on speed
        float speed = (info._speed > 20f) ? info._speed / 2f : info._speed;
        float cutTime = (info._speed == 0f) ? 1f : 1f / System.Math.Abs(speed);  // this is not accurate
        
        // Create shuffle bag
        _cutShuffleBag = new URandom.ShuffleBagCollection<float>(Brain.instance._rnd._rand);
        
        // Create as many cut times as there could be and add it to the shuffle bag
        _numCuts = (int)((float)info._totalTime / cutTime) - 5; // -5 so we don't cut at the very end of the spin
        // If the spin is too short, the count goes negative; one cut at time zero is kept so the
        // bag is never empty. A count of exactly zero is left as is.
        if (_numCuts < 0)
        {
            _numCuts = 1;
        }

        for (int i = 0; i < _numCuts; i++)
        {
            _cutShuffleBag.Add(i * cutTime, 1);
        }
    }

    public bool HasMoreCuts()
    {
        // Both limits apply: a long spin still stops after MAX_NUM_RANDOM_CUTS draws.
        return ((_cutCounter < _numCuts) && (_cutCounter < MAX_NUM_RANDOM_CUTS));
    }

    public float GetCutTime()
    {
        return _currentCutTime;
    }

    public void SetRandomCutTime()
    {
        // The counter is raised on every draw, so HasMoreCuts must be checked before calling this.
        _cutCounter++;
        _currentCutTime = _cutShuffleBag.Next();
    }
}
