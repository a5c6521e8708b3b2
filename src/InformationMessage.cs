using System;

/// <summary>
/// One hint of the slot machine's message line: its text, the event on which it may show, the
/// condition that must hold (with its arguments) and how its group is drawn from.
/// </summary>
[Serializable]
public class InformationMessage
{
    [Flags]
    public enum ShowEvent
    {
        OnLoad = 1,
        OnNoWin = 2,
        OnSpin = 4,
        OnWin = 8,
        OnWinFS = 16
    }

    public enum Condition
    {
        None,
        ShowProgressiveDetails,
        NumberOfSymbolsEqualTo,
        NumberOfSymbolsGreaterThan,
        BettingMax,
        NotBettingMax,
        LevelUpPercentGreaterThan,
        BonusGamePlaysGreaterThan,
        FreeSpinsWonGreaterThan,
        PayoutGreaterThan
    }

    public enum Storage
    {
        ShuffleBag,
        OrderedList
    }

    public string _text;
    public ShowEvent _showEvent;
    public Condition _condition;
    public float _arg1;
    public SymbolValue _arg2;
    public Storage _storage;
}
