/*
 * Asset type whose constructor fills _defaultMessages with a starter set of information messages.
 * Each entry pairs a text template containing placeholder tokens with the event that shows it, an
 * optional condition with up to two arguments, and a storage mode of shuffle bag or ordered list.
 * The entries cover loading, no-win hints, spin greetings and win descriptions.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu]
public class DefaultInformationMessages : ScriptableObject {

	public List<InformationMessage> _defaultMessages;

    public DefaultInformationMessages()
    {
        var list = new List<InformationMessage>();
        // The only load-time message, drawn from a shuffle bag.
        list.Add(new InformationMessage()
        {
            _text = "Playing [%MAX_LINES%] [%LINE_TYPE%] - Good Luck!",
            _showEvent = InformationMessage.ShowEvent.OnLoad,
            _storage = InformationMessage.Storage.ShuffleBag,
        });
        // No-win hint gated by the ShowProgressiveDetails condition.
        list.Add(new InformationMessage()
        {
            _text = "Bet %TOURNEY_MIN_BET% or above to win Jackpot",
            _showEvent = InformationMessage.ShowEvent.OnNoWin,
            _condition = InformationMessage.Condition.ShowProgressiveDetails,
            _storage = InformationMessage.Storage.OrderedList,
        });
        // For the NumberOfSymbolsEqualTo condition, _arg1 holds 2 and _arg2 the Hi_Scatter symbol,
        // while the text speaks of 3 or more. The next entry does the same with Hi_Bonus.
        list.Add(new InformationMessage()
        {
            _text = "3+ %SCATTER% awards FREE SPINS!", 
            _showEvent = InformationMessage.ShowEvent.OnNoWin,
            _condition = InformationMessage.Condition.NumberOfSymbolsEqualTo,
            _arg1 = 2,
            _arg2 = SymbolValue.Hi_Scatter,
            _storage = InformationMessage.Storage.OrderedList,
        });
        list.Add(new InformationMessage()
        {
            _text = "3+ %BONUS% awards the [%BONUS_GAME%] BONUS!",
            _showEvent = InformationMessage.ShowEvent.OnNoWin,
            _condition = InformationMessage.Condition.NumberOfSymbolsEqualTo,
            _arg1 = 2,
            _arg2 = SymbolValue.Hi_Bonus,
            _storage = InformationMessage.Storage.OrderedList,
        });
        // Uses the greater-than condition with 0 and Hi_Wild, unlike the equal-to entries above.
        list.Add(new InformationMessage()
        {
            _text = "%WILD% substitutes for other symbols!",
            _showEvent = InformationMessage.ShowEvent.OnNoWin,
            _condition = InformationMessage.Condition.NumberOfSymbolsGreaterThan,
            _arg1 = 0,
            _arg2 = SymbolValue.Hi_Wild,
            _storage = InformationMessage.Storage.OrderedList,
        });
        // This entry and the "Bet Big to Win Big!" entry below use opposite conditions, BettingMax
        // and NotBettingMax.
        list.Add(new InformationMessage()
        {
            _text = "Spin to Win!",
            _showEvent = InformationMessage.ShowEvent.OnNoWin,
            _condition = InformationMessage.Condition.BettingMax,
            _storage = InformationMessage.Storage.OrderedList,
        });
        // _arg1 here is the fraction 0.75 for the level-up percent condition, unlike the
        // whole-number arguments elsewhere.
        list.Add(new InformationMessage()
        {
            _text = "Bigger Bets Level Up Faster!",
            _showEvent = InformationMessage.ShowEvent.OnNoWin,
            _condition = InformationMessage.Condition.LevelUpPercentGreaterThan,
            _arg1 = 0.75f,
            _storage = InformationMessage.Storage.OrderedList,
        });
        list.Add(new InformationMessage()
        {
            _text = "Bet Big to Win Big!",
            _showEvent = InformationMessage.ShowEvent.OnNoWin,
            _condition = InformationMessage.Condition.NotBettingMax,
            _storage = InformationMessage.Storage.OrderedList,
        });
        // Both spin messages use shuffle-bag storage and set no condition.
        list.Add(new InformationMessage()
        {
            _text = "Bet Big! Win Big!",
            _showEvent = InformationMessage.ShowEvent.OnSpin,
            _storage = InformationMessage.Storage.ShuffleBag,
        });
        list.Add(new InformationMessage()
        {
            _text = "Good Luck!",
            _showEvent = InformationMessage.ShowEvent.OnSpin,
            _storage = InformationMessage.Storage.ShuffleBag,
        });
        // The three win entries combine OnWin and OnWinFS with a bitwise OR, so one entry carries
        // both events, and each uses a greater-than condition with 0.
        list.Add(new InformationMessage()
        {
            _text = "3+ %BONUS% awards the [%BONUS_GAME%] BONUS!",
            _showEvent = InformationMessage.ShowEvent.OnWin | InformationMessage.ShowEvent.OnWinFS,
            _condition = InformationMessage.Condition.BonusGamePlaysGreaterThan,
            _arg1 = 0,
            _storage = InformationMessage.Storage.OrderedList,
        });
        list.Add(new InformationMessage()
        {
            _text = "%SCATTER_NUM%x %SCATTER% awards FREE SPINS!",
            _showEvent = InformationMessage.ShowEvent.OnWin | InformationMessage.ShowEvent.OnWinFS,
            _condition = InformationMessage.Condition.FreeSpinsWonGreaterThan,
            _arg1 = 0,
            _storage = InformationMessage.Storage.OrderedList,
        });
        // Payout description built from several bracketed tokens, shown when the payout condition
        // exceeds 0.
        list.Add(new InformationMessage()
        {
            _text = "Win [%TOTAL_WIN_AMOUNT%]: [%MULTIPLIER_PREFIX%][%SYMBOL_COUNT%] of a Kind [%SYMBOL_NAME%] pays [%WIN_AMOUNT%][%RESULT_NUM_WAYS_SUFFIX%]",
            _showEvent = InformationMessage.ShowEvent.OnWin | InformationMessage.ShowEvent.OnWinFS,
            _condition = InformationMessage.Condition.PayoutGreaterThan,
            _arg1 = 0,
            _storage = InformationMessage.Storage.OrderedList,
        });
        // The constructor sets the default list; values serialized into an asset replace it when
        // Unity loads that asset.
        _defaultMessages = list;
    }
}
