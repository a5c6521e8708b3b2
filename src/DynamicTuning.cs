/*
 * Holds one dynamic tuning rule: a segment name, a trigger chance, a bet range, a respin count and
 * a positive or negative flag. IsValid checks the rule against the current bet and a random roll,
 * and Activate passes the rule's settings to the symbol collection model's ForceOdds.
 */
using System;
using UnityEngine;
public class DynamicTuning
{
    public string _segmentName;
    public float _percentChanceToTrigger;
    public bool _positiveInfluence;
    public int _numRespins;
    public float _minBet;
    public float _maxBet;

    public DynamicTuning()
    {

    }



    /// <summary>
    /// A zero or negative _minBet or _maxBet turns that bound off. A random roll happens only after
    /// the respin count and bet checks pass, so each call that gets that far draws a new random
    /// number.
    /// </summary>
    public bool IsValid(double betAmount)
    {
        if (_numRespins <= 0)
            return false;

        if (_minBet > 0 && betAmount < _minBet)
            return false;

        if (_maxBet > 0 && betAmount > _maxBet)
            return false;

        // The integer from Range(1, 1000) is divided by 1000 to give a fraction. For example, 250
        // becomes 0.25, and it passes when _percentChanceToTrigger is 0.25 or higher.
        float roll = Brain.instance._secureRnd.Range(1, 1000) / 1000.0f;

        if (roll > _percentChanceToTrigger)
            return false;

        return true;
    }

    /// <summary>
    /// this should only be called when you know this DynamicTuning set is the one you want to use...
    /// </summary>
    public void Activate()
    {
        SymbolCollectionManagerModel symModel = Brain.instance._slotMachineModel._symbolCollectionManagerModel;
        symModel.ForceOdds(_positiveInfluence, _numRespins, _segmentName);
    }

    public string ToString()
    {
        return string.Format("Segment name: {0}, Percent chance: {1}, Positive? {2}, Num respins: {3}, Valid Bet Range: {4}-{5}", new object[] { _segmentName, _percentChanceToTrigger, _positiveInfluence, _numRespins, _minBet, _maxBet });
    }
}
