using UnityEngine;
using System;
using URandom;

/// <summary>
/// Builds the winning prize list for the light selection bonus when it is constructed: parses the
/// weights file, picks one weighted prize per selection and totals the winnings.
/// </summary>
public class LightsWheelSelectionModel
{
    #region members
    /// <summary>
    /// Which prize to land on is made by a weighted.
    /// </summary>
    public ShuffleBagCollection<int> _prizeWeights;
    
    /// <summary>
    /// Prize Prototypes (This assumes like 5-7 different unique prizes at most).
    /// </summary>
    public LightSelectionPrizeData[] _prizes;
    
    /// <summary>
    /// stores re-order data of selection indexes to make the timing have some rhyme and reason
    /// </summary>
    public int[] _selectionOrder;
    
    /// <summary>
    /// This is only used for sending off to backend for verification, and on the spinResultSummary.
    /// The actual machine knows its order either way.
    /// </summary>
    public int[] _winningSelections;
    
    /// <summary>
    /// After calculating the winning selections, we could just add them all up to know how much we should be giving them
    /// </summary>
    public double _totalWinnings;
    
    /// <summary>
    /// ORDER OF FREE SPINS MATTERS!!!
    /// array of size how many free spins in a bonus, the value is how many total selections, aka machines, there should be.
    /// (you can win multiple machines on a single free spin and vice versa).
    /// ex: i have 3 spins and it gives me 1 machine on spin 1, 5 machines on spin 2, and 2 additional machines on spin 3.
    /// </summary>
    public int[] _spinsToBonusCount;
    private double _lastBetAmount;
    #endregion

    #region constructor
    /// <param name="weights">same file format as always</param>
    public LightsWheelSelectionModel (string weights) {
        // The bet is read once here, so every prize value below is scaled to the bet that was
        // active when this model was built.
        _lastBetAmount = (double)SlotMachine.instance._model._lastBetAmount;
        ParseWeightsFile(weights);
        // One weighted pick is drawn per selection, so the selection count depends on the free
        // spin count stored in the current spin result summary.
        int count = CalculateTotalSpins();
        _winningSelections = new int[count];
        for (int i = 0; i < count; i++) {
            // Next returns a prize index, which is the key added for that prize in
            // ParseWeightsFile.
            int index = _prizeWeights.Next();
            _winningSelections[i] = index;
            double winValue = _prizes[index]._value;
            _totalWinnings += winValue;
        }
    }
    #endregion

    #region helper methods
    /// <summary>
    /// Expects at least four lines: values, weights, prize types and the selection count for each
    /// free spin count. Empty data returns early and leaves the weights and prizes null.
    /// </summary>
    private void ParseWeightsFile(string data) {
        if (string.IsNullOrEmpty(data)) {
            //Unable to parse null data
            return;
        }
        string[] lines = data.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries);
        
        //First Line = Values
        string[] valueStrings = lines[0].Split(',');
        //Second Line, Weights
        string[] weightStrings = lines[1].Split(',');
        //Third line, prize type
        string[] typeStrings = lines[2].Split(',');
        //Fourth line, selection count per free spin count
        string[] selectionCountBySpinStrings = lines[3].Split(',');
        
        // The values line sets the prize count, so the weight and type lines need at least as many
        // entries.
        int prizeCount = valueStrings.Length;
        _prizeWeights = new ShuffleBagCollection<int>(0, Brain.instance._rnd._rand);
        _prizes = new LightSelectionPrizeData[prizeCount];
        
        float baseBet = HelperMethods.GetBaseBet(SlotMachine.instance._themeConfig);
        for (int i = 0; i < prizeCount; i++) {
            double value = double.Parse(valueStrings[i]);
            // Scales each value from the base bet to the last bet, e.g. a value of 50 at a base
            // bet of 100 with a bet of 400 becomes 200.
            double newValue = _lastBetAmount * (value / baseBet);
            int weight = int.Parse(weightStrings[i]);
            string type = typeStrings[i];
            _prizes[i] = new LightSelectionPrizeData(type, newValue) {
                _baseValue = value,
                _weight = weight,
            };
            _prizeWeights.Add(i, weight);
        }
        int spinCount = selectionCountBySpinStrings.Length;
        _spinsToBonusCount = new int[spinCount];
        for(int i = 0; i < spinCount; i++) {
            // The index is the free spin count and the entry is the selection total, so entry 0
            // applies to zero free spins.
            _spinsToBonusCount[i] = int.Parse(selectionCountBySpinStrings[i]);  
        }
    }
    private int CalculateTotalSpins() {
        // Falls back to a single selection when the free spin count has no entry in the table.
        int selectionCount = 1;
        int i = SlotMachine.instance._model._currentSpinResultSummary._freeSpinsPaylines[0]._count;
        if(i > _spinsToBonusCount.Length-1 || i < 0) {
            FC.Debug.LogError("LightsWheelSelectionModel: Somehow we trying to do the selection screen with "+i+"free spins??");
        }
        else {
            selectionCount = _spinsToBonusCount[i];
        }
        return selectionCount;
    }
    #endregion

    public class LightSelectionPrizeData
    {
        public string _type;
        public double _value;
        public double _baseValue;
        public int _weight;
        public LightSelectionPrizeData(string type, double value) {
            this._type = type;
            this._value = value;
        }
    }
}
