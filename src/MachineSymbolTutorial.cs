using UnityEngine;

/// <summary>
/// The help window shown on entering a machine: the machine's feature symbols, each with its name
/// and hint.
/// </summary>
public class MachineSymbolTutorial : FullScreenWindow
{
    public TextBoxProxy[] _symbolNames;
    public TextBoxProxy[] _symbolHints;

    public override void Start()
    {
        base.Start();

        SymbolValue[] symbols = SlotMachine.instance._themeConfig._helpScreenSymbols;
        SymbolCollectionManagerModel model = SlotMachine.instance._model._symbolCollectionManagerModel;
        for (int i = 0; i < symbols.Length && i < _symbolNames.Length; i++)
        {
            Symbol symbol = model.GetSymbolForSymbolId(symbols[i]);
            _symbolNames[i].text = symbol._name;
            if (i < _symbolHints.Length)
            {
                _symbolHints[i].text = symbol._hint;
            }
        }

        DoneLoading();
    }
}
