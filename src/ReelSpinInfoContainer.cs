/*
 * Per-spin working data: one ReelSpinInfo list and one spin time per reel, plus a deduplicated
 * list of times to check.
 */
using System.Collections.Generic;

public class ReelSpinInfoContainer 
{
    public List<float> _timesToCheck;
    public List<RandomCutInfo> _randomCutInfos;
    public List<List<ReelSpinInfo>> _fullInfoLists = new List<List<ReelSpinInfo>>();
    public float[] _reelSpinTimes;

    public ReelSpinInfoContainer(int numReels)
    {
        for (int i = 0; i < numReels; i++)
        {
            _fullInfoLists.Add(new List<ReelSpinInfo>());
        }

        _reelSpinTimes = new float[numReels];
    }

    /// <summary>
    /// Creates the list on first use and skips a time already present, matched by exact float
    /// equality, so 1.0 and 1.0000001 are both kept.
    /// </summary>
    public void AddTimeToCheck(float timeToCheck)
    {
        if (_timesToCheck == null)
        {
            _timesToCheck = new List<float>();
        }

        bool addTime = true;
        for(int i = 0, count = _timesToCheck.Count; i < count; i++)
        {
            if(_timesToCheck[i] == timeToCheck)
            {
                addTime = false;
                break;
            }
        }
        if (addTime)
        {
            _timesToCheck.Add(timeToCheck);
        }
    }

    /// <summary>
    /// Rebuilds the per-reel lists for numReels, but only zeroes _reelSpinTimes, which keeps the
    /// length given to the constructor. _randomCutInfos is left untouched.
    /// </summary>
    public void Reset(int numReels)
    {
        _fullInfoLists = new List<List<ReelSpinInfo>>();
        for (int i = 0; i < numReels; i++)
        {
            _fullInfoLists.Add(new List<ReelSpinInfo>());
        }
        _timesToCheck = null;

        for(int i = 0, count = _reelSpinTimes.Length; i < count; i++)
        {
            _reelSpinTimes[i] = 0f;
        }
    }
}
