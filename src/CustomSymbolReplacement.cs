/*
 * Swaps special symbols on the reels for symbols picked at random before each final board is
 * generated. Init builds the key-to-replacement map from one of two sources. With group weights,
 * one weighted group supplies the replacements for SP1, SP2 and so on, in order. Otherwise a text
 * table of key, replacement and weight triples gives each key its own weighted shuffle bag. Before
 * each board generation, GenerateNewMysts draws fresh picks, and OnReelSpecialSymbol replaces each
 * special symbol the model reports with the current pick.
 */
using System.Collections.Generic;

public sealed class CustomSymbolReplacement : CustomMechanics
{
    public UnityEngine.TextAsset _SymbolReplacementData;
    /// <summary>
    /// When true, Init ignores the text data even if it is assigned.
    /// </summary>
    public bool _useGroupWeights;

    public Weights[] _groupWeights;

    private Dictionary<SymbolValue, SymbolValue> _overrideSymbols;
    private Dictionary<SymbolValue, URandom.ShuffleBagCollection<SymbolValue>> _shuffleBags;
    /// <summary>
    /// Draws a whole Weights group at once, so every special symbol gets its replacement from the
    /// same group.
    /// </summary>
    private URandom.ShuffleBagCollection<Weights> _groupBag;

    protected override void Init()
    {
        _overrideSymbols = new Dictionary<SymbolValue, SymbolValue>();
        _shuffleBags = new Dictionary<SymbolValue, URandom.ShuffleBagCollection<SymbolValue>>();
        // Created in both modes but filled only by InitGroups.
        _groupBag = new URandom.ShuffleBagCollection<Weights>(Brain.instance._rnd._rand);

        if (_useGroupWeights)
        {
            InitGroups();
        }
        else if (_SymbolReplacementData != null)
        {
            InitData(_SymbolReplacementData.text);
        }

        _model.OnBeforeFinalBoardGeneration += ModelOnBoardGeneration;
        _model.OnReelSpecialSymbol += OnReelSpecialSymbol;
    }

    public override void Unload()
    {
        // Unsubscribe to prevent leaking
        _model.OnBeforeFinalBoardGeneration -= ModelOnBoardGeneration;
        _model.OnReelSpecialSymbol -= OnReelSpecialSymbol;
    }

    /// <summary>
    /// The ref parameter lets this handler overwrite the model's symbol in place.
    /// </summary>
    void OnReelSpecialSymbol(ref SymbolValue value)
    {
        value = GetReplacement(value);
    }

    void ModelOnBoardGeneration()
    {
        GenerateNewMysts();
    }

    void InitData(string data)
    {
        int index = 0;
        // Holds one row of three tokens: key, replacement and weight.
        string[] currLn = new string[3];

        // Tokens are grouped by count alone, whatever the line layout; a table of seven words
        // yields two entries, and the seventh word is dropped.
        foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(data, @"(\w+)(?:[\t\n\r]*)"))
        {
            currLn[index] = m.Groups[1].Value;
            index++;

            if (index == 3)
            {
                index = 0;

                SymbolValue key = SlotMachineSpinResolverModel.StringToSymbolValue(currLn[0]);
                SymbolValue value = SlotMachineSpinResolverModel.StringToSymbolValue(currLn[1]);
                // int.Parse throws on a non-numeric third token, which stops the parse.
                int weight = int.Parse(currLn[2]);

                if (!_shuffleBags.ContainsKey(key))
                {
                    _shuffleBags.Add(key, new URandom.ShuffleBagCollection<SymbolValue>(Brain.instance._rnd._rand));
                    // Each key holds None until GenerateNewMysts runs.
                    _overrideSymbols.Add(key, SymbolValue.None);
                }

                // A repeated key adds more weighted choices to the same bag.
                _shuffleBags[key].Add(value, weight);
            }
        }
    }

    void InitGroups()
    {
        for (int i = 0, iMax = _groupWeights.Length; i < iMax; i++)
        {
            _groupBag.Add(_groupWeights[i], _groupWeights[i].weight);
            SymbolValue[] replacementsArray = _groupWeights[i].replacements;

            for (int j = 0; j < replacementsArray.Length; j++)
            {
                // Position j in a group's replacements maps to special symbol SP(j+1), so the
                // first entry replaces SP1.
                SymbolValue key = GetSpecialSymbol(j + 1);

                if (!_overrideSymbols.ContainsKey(key))
                    _overrideSymbols.Add(key, SymbolValue.None);
            }
        }
    }

    SymbolValue GetSpecialSymbol(int num)
    {
        // Builds the name from the number, so 2 gives "SP2", and converts it with the model's
        // lookup.
        return SlotMachineSpinResolverModel.StringToSymbolValue("SP" + num);
    }

    public void GenerateNewMysts()
    {
        // Generate final set of override symbols
        if (_useGroupWeights)
        {
            SymbolValue[] replacementsArray = _groupBag.Next().replacements;

            for (int i = 0, iMax = replacementsArray.Length; i < iMax; i++)
            {
                SymbolValue mystKey = GetSpecialSymbol(i + 1);
                _overrideSymbols[mystKey] = replacementsArray[i];
            }
        }
        else
        {
            foreach (KeyValuePair<SymbolValue, URandom.ShuffleBagCollection<SymbolValue>> kvp in _shuffleBags)
            {
                SymbolValue val = kvp.Value.Next();
                _overrideSymbols[kvp.Key] = val;
            }
        }

        // Check gen mystery symbols against other generated gen mystery symbols to prevent repeat
        foreach (KeyValuePair<SymbolValue, URandom.ShuffleBagCollection<SymbolValue>> kvp in _shuffleBags)
        {
            if (_overrideSymbols.ContainsKey(_overrideSymbols[kvp.Key]))
                _overrideSymbols[kvp.Key] = _overrideSymbols[_overrideSymbols[kvp.Key]];
        }
    }

    SymbolValue GetReplacement(SymbolValue old)
    {
        // Returns None for a known key until the first picks are generated.
        if (_overrideSymbols.ContainsKey(old))
            return _overrideSymbols[old];

        FC.Debug.LogError("CustomSymbolReplacement.GetReplacement: No Replacement found for " + old);
        return old;
    }

    /// <summary>
    /// One weighted group, whose replacements are ordered by special symbol number.
    /// </summary>
    [System.Serializable]
    public class Weights
    {
        public int weight;
        public SymbolValue[] replacements;
    }
}
