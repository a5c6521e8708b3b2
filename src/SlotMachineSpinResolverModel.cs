using System;
using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// The rules of a machine: its reel strips (normal, free-spin and named sets, with the weight of
/// each strip position), its paylines, its payout table and which symbols substitute for which.
/// It finds the wins on a board: on the paylines, by ways to pay, or by islands of touching symbols,
/// plus the scatters anywhere. Boards are board[reel][row], row 0 at the top.
/// </summary>
public class SlotMachineSpinResolverModel
{
    /// <summary>
    /// Every win the board holds, before the best win of each payline is chosen: per payline (or
    /// per ways / island win) the candidates, and the scatter wins. Mechanics change them through
    /// SlotMachineModel.OnBeforeDetermineBestResultOnPayline.
    /// </summary>
    public class RawSpinResults
    {
        public List<List<PaylineResult>> _paylines = new List<List<PaylineResult>>();
        public List<PaylineResult> _scatter = new List<PaylineResult>();
    }

    /// <summary>
    /// The symbols a win was read from: one row per reel, from the left.
    /// </summary>
    public class ProcessPaylineData
    {
        public SymbolSpriteData[][] _board;
        public int[] _rows;
        public SymbolValue _symbol;

        public ProcessPaylineData(SymbolSpriteData[][] board, int[] rows, SymbolValue symbol)
        {
            _board = board;
            _rows = rows;
            _symbol = symbol;
        }

        /// <summary>
        /// How many of the first count symbols are the substitute standing in for the win's symbol.
        /// </summary>
        public int NumSubstitutionsOnLeft(SymbolValue substitute, int count)
        {
            int num = 0;
            for (int reel = 0; reel < count && reel < _rows.Length; reel++)
            {
                if (substitute != _symbol && _board[reel][_rows[reel]]._symbolValue == substitute)
                {
                    num++;
                }
            }
            return num;
        }

        /// <summary>
        /// How many of the given cells hold the substitute standing in for the win's symbol.
        /// </summary>
        public int NumSubstitutionsOnAny(SymbolValue substitute, List<SymbolPosition> positions)
        {
            int num = 0;
            for (int i = 0; i < positions.Count; i++)
            {
                if (substitute != _symbol && _board[positions[i]._reel][positions[i]._position]._symbolValue == substitute)
                {
                    num++;
                }
            }
            return num;
        }
    }

    /// <summary>
    /// A symbol that stands in for the others (a wild), except the listed ones, on the listed reels
    /// (all reels when there is no list).
    /// </summary>
    public class SubstitutionInfo
    {
        public SymbolValue _symbol;
        public HashSet<SymbolValue> _except = new HashSet<SymbolValue>();
        public List<int> _reels;

        public bool SubstitutesFor(SymbolValue symbol, int reel)
        {
            return !_except.Contains(symbol) && (_reels == null || _reels.Count == 0 || _reels.Contains(reel));
        }
    }

    public class SubstitutionData
    {
        public List<SubstitutionInfo> _symbols = new List<SubstitutionInfo>();

        public void Add(SubstitutionInfo info)
        {
            _symbols.Add(info);
        }
    }

    public class NamedReels
    {
        public string _name;
        public List<SymbolValue>[] _reelsOrder;
        public List<int>[] _reelsWeights;
    }

    // The machine's data file, Resources/Machines/<theme id>/machine.json. Strips and weights are
    // strings of symbol codes or numbers separated by spaces, one per reel.
    public class MachineData
    {
        public string[] reels;
        public string[] weights;
        public string[] freeSpinReels;
        public string[] freeSpinWeights;
        public NamedReelsData[] namedReels;
        public PayoutData[] payouts;
        public SubstitutionJson[] substitutions;
    }

    public class NamedReelsData
    {
        public string name;
        public string[] reels;
        public string[] weights;
    }

    public class PayoutData
    {
        public string name;
        public string symbols;
        public float[] pays;
        public bool scatter;
        public int min;
    }

    public class SubstitutionJson
    {
        public string symbol;
        public string except;
        public int[] reels;
    }

    public List<List<SymbolValue>> _reelsOrder;
    public List<List<int>> _reelsOrderWeights;
    public List<List<SymbolValue>> _reelsOrderFreeSpins;
    public List<List<int>> _reelsOrderFreeSpinsWeights;
    public List<NamedReels> _namedReels = new List<NamedReels>();
    public PayoutTable _payoutTable = new PayoutTable();
    public List<int[]> _payLines = new List<int[]>();
    public SubstitutionData _substitutionData = new SubstitutionData();

    private Brain _brain;

    public SlotMachineSpinResolverModel(Brain brain)
    {
        _brain = brain;
    }

    public int _numPayLines
    {
        get { return _payLines.Count; }
    }

    private SlotMachineModel _model
    {
        get { return _brain._slotMachineModel; }
    }

    #region Loading

    /// <summary>
    /// Loads the theme's strips, payouts and substitutions from Resources/Machines/&lt;id&gt;/machine,
    /// and its paylines from the game's payline files.
    /// </summary>
    public void LoadDataNew(SlotMachineThemeConfig themeConfig)
    {
        string path = "Machines/" + themeConfig._id + "/machine";
        TextAsset text = Resources.Load<TextAsset>(path);
        if (text == null)
        {
            FC.Debug.LogError("SlotMachineSpinResolverModel: no machine data at " + path);
            return;
        }

        MachineData data = JsonReader.Deserialize<MachineData>(text.text);
        int numReels = themeConfig._reelsConfig._NumReels;

        _reelsOrder = ParseStrips(data.reels, numReels);
        _reelsOrderWeights = ParseWeights(data.weights, numReels);
        _reelsOrderFreeSpins = ParseStrips(data.freeSpinReels, numReels);
        _reelsOrderFreeSpinsWeights = ParseWeights(data.freeSpinWeights, numReels);

        _namedReels.Clear();
        if (data.namedReels != null)
        {
            foreach (NamedReelsData named in data.namedReels)
            {
                _namedReels.Add(new NamedReels
                {
                    _name = named.name,
                    _reelsOrder = ParseStrips(named.reels, numReels).ToArray(),
                    _reelsWeights = ParseWeights(named.weights, numReels).ToArray()
                });
            }
        }

        _payoutTable = new PayoutTable();
        if (data.payouts != null)
        {
            foreach (PayoutData payout in data.payouts)
            {
                PayoutTable.Entry entry = new PayoutTable.Entry();
                entry._source._name = payout.name;
                entry._source._symbols = ParseSymbols(payout.symbols);
                entry._payouts = payout.pays ?? new float[0];
                entry._scatter = payout.scatter;
                entry._minCount = payout.min > 0 ? payout.min : FirstPayingCount(entry._payouts);
                _payoutTable._entries.Add(entry);
            }
        }

        _substitutionData = new SubstitutionData();
        if (data.substitutions != null)
        {
            foreach (SubstitutionJson sub in data.substitutions)
            {
                _substitutionData.Add(new SubstitutionInfo
                {
                    _symbol = StringToSymbolValue(sub.symbol),
                    _except = new HashSet<SymbolValue>(ParseSymbols(sub.except)),
                    _reels = sub.reels != null ? new List<int>(sub.reels) : null
                });
            }
        }

        _payLines = LoadPaylines(themeConfig._reelConfigId);
        FC.Debug.LogFormat("SlotMachineSpinResolverModel: loaded {0}: {1} reels, {2} payouts, {3} paylines, {4} named reel sets",
            themeConfig._id, _reelsOrder.Count, _payoutTable._entries.Count, _payLines.Count, _namedReels.Count);
    }

    /// <summary>
    /// The layout's section ("[Config3x3]") of GameLoadingManager's global payline file, or else its
    /// default payline file. A payline is a line of rows, one per reel, 0 being the top row.
    /// </summary>
    private static List<int[]> LoadPaylines(ReelsConfig.ReelsConfiguration layout)
    {
        GameLoadingManager manager = GameLoadingManager.instance;
        List<int[]> lines = manager != null && manager._globalPaylineFile != null ? ParsePaylines(manager._globalPaylineFile.text, layout.ToString()) : new List<int[]>();
        if (lines.Count == 0 && manager != null && manager._defaultPaylineFile != null)
        {
            lines = ParsePaylines(manager._defaultPaylineFile.text, null);
        }
        if (lines.Count == 0)
        {
            FC.Debug.LogError("SlotMachineSpinResolverModel: no paylines for " + layout);
        }
        return lines;
    }

    private static List<int[]> ParsePaylines(string text, string section)
    {
        List<int[]> lines = new List<int[]>();
        bool inSection = section == null;
        foreach (string raw in text.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries))
        {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            if (line.StartsWith("["))
            {
                inSection = section != null && line.Trim('[', ']') == section;
                continue;
            }
            if (inSection)
            {
                string[] parts = line.Split(HelperMethods.SPLIT_COMMA_OR_SPACE, StringSplitOptions.RemoveEmptyEntries);
                lines.Add(Array.ConvertAll(parts, int.Parse));
            }
        }
        return lines;
    }

    private static List<List<SymbolValue>> ParseStrips(string[] strips, int numReels)
    {
        List<List<SymbolValue>> result = new List<List<SymbolValue>>();
        for (int i = 0; i < numReels; i++)
        {
            result.Add(strips != null && i < strips.Length ? ParseSymbols(strips[i]) : null);
        }
        return result;
    }

    private static List<List<int>> ParseWeights(string[] weights, int numReels)
    {
        List<List<int>> result = new List<List<int>>();
        for (int i = 0; i < numReels; i++)
        {
            if (weights != null && i < weights.Length)
            {
                string[] parts = weights[i].Split(HelperMethods.SPLIT_COMMA_OR_SPACE, StringSplitOptions.RemoveEmptyEntries);
                result.Add(new List<int>(Array.ConvertAll(parts, int.Parse)));
            }
            else
            {
                result.Add(null);
            }
        }
        return result;
    }

    private static List<SymbolValue> ParseSymbols(string codes)
    {
        List<SymbolValue> result = new List<SymbolValue>();
        if (codes != null)
        {
            foreach (string code in codes.Split(HelperMethods.SPLIT_COMMA_OR_SPACE, StringSplitOptions.RemoveEmptyEntries))
            {
                result.Add(StringToSymbolValue(code));
            }
        }
        return result;
    }

    private static int FirstPayingCount(float[] payouts)
    {
        for (int i = 0; i < payouts.Length; i++)
        {
            if (payouts[i] > 0)
            {
                return i + 1;
            }
        }
        return payouts.Length + 1;
    }

    private static readonly Dictionary<string, SymbolValue> _symbolCodes = new Dictionary<string, SymbolValue>(StringComparer.OrdinalIgnoreCase)
    {
        { "-", SymbolValue.None }, { "BL", SymbolValue.None },
        { "W", SymbolValue.Hi_Wild }, { "B", SymbolValue.Hi_Bonus }, { "S", SymbolValue.Hi_Scatter },
        { "X", SymbolValue.Xp_Star }, { "ES", SymbolValue.Hi_Expanding_Scatter }, { "EW", SymbolValue.Hi_Expanding_Wild },
        { "T", SymbolValue.Tournament_Symbol }, { "J", SymbolValue.Jackpot_Symbol },
        { "SP1", SymbolValue.Hi_Special1 }, { "SP2", SymbolValue.Hi_Special2 }, { "SP3", SymbolValue.Hi_Special3 }, { "SP4", SymbolValue.Hi_Special4 }
    };

    /// <summary>
    /// A symbol from its name ("Mid3", "Hi_Wild") or its code in the machine data: L1..L7, M1..M7,
    /// W (wild), B (bonus), S (scatter), X (xp star), ES, EW, T, J, SP1..SP4, and "-" for a blank.
    /// </summary>
    public static SymbolValue StringToSymbolValue(string text)
    {
        SymbolValue value;
        if (_symbolCodes.TryGetValue(text, out value))
        {
            return value;
        }

        int number;
        if (text.Length >= 2 && int.TryParse(text.Substring(1), out number) && number >= 1 && number <= 7)
        {
            if (char.ToUpperInvariant(text[0]) == 'L') return SymbolValue.Low1 + (number - 1);
            if (char.ToUpperInvariant(text[0]) == 'M') return SymbolValue.Mid1 + (number - 1);
        }

        if (HelperMethods.TryParseEnum(text, out value, true))
        {
            return value;
        }

        FC.Debug.LogError("StringToSymbolValue: unknown symbol " + text);
        return SymbolValue.None;
    }

    #endregion

    #region Spin results

    public static List<SymbolPosition> GetSymbolPositions(SymbolValue symbol, SymbolSpriteData[][] board)
    {
        List<SymbolPosition> positions = new List<SymbolPosition>();
        for (int reel = 0; reel < board.Length; reel++)
        {
            for (int row = 0; row < board[reel].Length; row++)
            {
                if (board[reel][row]._symbolValue == symbol)
                {
                    positions.Add(new SymbolPosition(reel, row));
                }
            }
        }
        return positions;
    }

    /// <summary>
    /// Wins on the paylines, read from the left: for each payline the best paying win, and the
    /// scatter wins.
    /// </summary>
    public List<PaylineResult> ProcessSpinResult(SymbolSpriteData[][] board)
    {
        RawSpinResults raw = new RawSpinResults();
        for (int lineId = 0; lineId < _payLines.Count; lineId++)
        {
            int[] rows = _payLines[lineId];
            List<PaylineResult> candidates = new List<PaylineResult>();
            foreach (PayoutTable.Entry entry in _payoutTable._entries)
            {
                if (entry._scatter)
                {
                    continue;
                }

                SymbolValue symbol;
                int count = CountFromLeft(board, rows, entry, out symbol);
                if (count < entry._minCount || entry.GetPayout(count) <= 0)
                {
                    continue;
                }

                PaylineResult result = new PaylineResult(_model, PaylineResultMatchType.InARow, symbol, count, false, entry._isGroup ? entry._source._name : string.Empty, lineId, 1);
                result._symbolPositions = (int[])rows.Clone();
                result._reelPositions = ReelIndexes(rows.Length);
                AddCandidate(candidates, result, entry.GetPayout(count), entry, board, rows);
            }
            raw._paylines.Add(candidates);
        }

        return ChooseResults(board, raw);
    }

    /// <summary>
    /// Wins by ways to pay: a symbol on each reel from the left, in any row, pays its table pay
    /// times the number of ways (rows matching on reel 1 × on reel 2 × …).
    /// </summary>
    public List<PaylineResult> ProcessSpinResultWaysToPay(SymbolSpriteData[][] board)
    {
        RawSpinResults raw = new RawSpinResults();
        for (int entryId = 0; entryId < _payoutTable._entries.Count; entryId++)
        {
            PayoutTable.Entry entry = _payoutTable._entries[entryId];
            if (entry._scatter)
            {
                continue;
            }

            List<SymbolPosition> cells = new List<SymbolPosition>();
            List<int> firstRows = new List<int>();
            int ways = 1;
            bool exact = false;
            SymbolValue symbol = entry._source._symbols[0];
            for (int reel = 0; reel < board.Length; reel++)
            {
                int onReel = 0;
                for (int row = 0; row < board[reel].Length; row++)
                {
                    SymbolValue value = board[reel][row]._symbolValue;
                    if (!Matches(value, entry, reel))
                    {
                        continue;
                    }
                    if (entry._source._symbols.Contains(value))
                    {
                        if (!exact) symbol = value;
                        exact = true;
                    }
                    if (onReel == 0) firstRows.Add(row);
                    cells.Add(new SymbolPosition(reel, row));
                    onReel++;
                }
                if (onReel == 0)
                {
                    break;
                }
                ways *= onReel;
            }

            int count = firstRows.Count;
            if (!exact || count < entry._minCount || entry.GetPayout(count) <= 0)
            {
                continue;
            }

            // Only the reels that count take part in the ways.
            cells.RemoveAll(c => c._reel >= count);
            PaylineResult result = new PaylineResult(_model, PaylineResultMatchType.InARow, symbol, count, false, entry._isGroup ? entry._source._name : string.Empty, entryId, 1);
            result._symbolPositions = firstRows.ToArray();
            result._reelPositions = ReelIndexes(count);
            result._realSymbolPositions = cells;
            List<PaylineResult> candidates = new List<PaylineResult>();
            AddCandidate(candidates, result, entry.GetPayout(count) * ways, entry, board, result._symbolPositions);
            raw._paylines.Add(candidates);
        }

        return ChooseResults(board, raw);
    }

    /// <summary>
    /// Wins by islands: touching cells (side by side or one above the other) of a symbol, with its
    /// substitutes, pay the table pay for the island's size, counted anywhere in the island.
    /// </summary>
    public List<PaylineResult> ProcessSpinResultIslandPays(SymbolSpriteData[][] board)
    {
        RawSpinResults raw = new RawSpinResults();
        for (int entryId = 0; entryId < _payoutTable._entries.Count; entryId++)
        {
            PayoutTable.Entry entry = _payoutTable._entries[entryId];
            if (entry._scatter)
            {
                continue;
            }

            HashSet<int> visited = new HashSet<int>();
            for (int reel = 0; reel < board.Length; reel++)
            {
                for (int row = 0; row < board[reel].Length; row++)
                {
                    SymbolValue value = board[reel][row]._symbolValue;
                    if (!entry._source._symbols.Contains(value) || visited.Contains(reel * 100 + row))
                    {
                        continue;
                    }

                    List<SymbolPosition> island = FloodFill(board, entry, reel, row, visited);
                    if (island.Count < entry._minCount || entry.GetPayout(island.Count) <= 0)
                    {
                        continue;
                    }

                    island.Sort((a, b) => a._reel != b._reel ? a._reel.CompareTo(b._reel) : a._position.CompareTo(b._position));
                    PaylineResult result = new PaylineResult(_model, PaylineResultMatchType.InARow, value, island.Count, true, entry._isGroup ? entry._source._name : string.Empty, entryId, 1);
                    result.SetPositionsFromList(island);
                    result._realSymbolPositions = island;
                    List<PaylineResult> candidates = new List<PaylineResult>();
                    AddCandidate(candidates, result, entry.GetPayout(island.Count), entry, board, result._symbolPositions);
                    raw._paylines.Add(candidates);
                }
            }
        }

        return ChooseResults(board, raw);
    }

    private List<SymbolPosition> FloodFill(SymbolSpriteData[][] board, PayoutTable.Entry entry, int reel, int row, HashSet<int> visited)
    {
        List<SymbolPosition> island = new List<SymbolPosition>();
        Stack<SymbolPosition> open = new Stack<SymbolPosition>();
        open.Push(new SymbolPosition(reel, row));
        visited.Add(reel * 100 + row);
        while (open.Count > 0)
        {
            SymbolPosition cell = open.Pop();
            island.Add(cell);
            int[,] steps = { { 1, 0 }, { -1, 0 }, { 0, 1 }, { 0, -1 } };
            for (int i = 0; i < 4; i++)
            {
                int r = cell._reel + steps[i, 0];
                int p = cell._position + steps[i, 1];
                if (r < 0 || r >= board.Length || p < 0 || p >= board[r].Length || visited.Contains(r * 100 + p))
                {
                    continue;
                }
                if (Matches(board[r][p]._symbolValue, entry, r))
                {
                    visited.Add(r * 100 + p);
                    open.Push(new SymbolPosition(r, p));
                }
            }
        }
        return island;
    }

    /// <summary>
    /// Adds the scatter wins, lets the mechanics change the raw results, and keeps the best win of
    /// each payline (the highest pay, then the longest) and every scatter win.
    /// </summary>
    private List<PaylineResult> ChooseResults(SymbolSpriteData[][] board, RawSpinResults raw)
    {
        foreach (PayoutTable.Entry entry in _payoutTable._entries)
        {
            if (!entry._scatter)
            {
                continue;
            }

            List<SymbolPosition> positions = new List<SymbolPosition>();
            foreach (SymbolValue symbol in entry._source._symbols)
            {
                positions.AddRange(GetSymbolPositions(symbol, board));
            }

            SymbolValue first = entry._source._symbols[0];
            int minCount = first == SymbolValue.Hi_Scatter ? _model._scatterWinCount : entry._minCount;
            if (positions.Count == 0 || positions.Count < minCount)
            {
                continue;
            }

            PaylineResult result = new PaylineResult(_model, PaylineResultMatchType.Scatter, first, positions.Count, false, entry._isGroup ? entry._source._name : string.Empty, 0, 1);
            result.SetPositionsFromList(positions);
            result._payOut = entry.GetPayout(positions.Count);
            raw._scatter.Add(result);
        }

        _model.InvokeDetermineBestResultOnPayline(board, raw);

        List<PaylineResult> results = new List<PaylineResult>();
        foreach (List<PaylineResult> candidates in raw._paylines)
        {
            if (candidates == null)
            {
                continue;
            }

            PaylineResult best = null;
            foreach (PaylineResult candidate in candidates)
            {
                if (best == null || candidate._payOut > best._payOut || (candidate._payOut == best._payOut && candidate._count > best._count))
                {
                    best = candidate;
                }
            }
            if (best != null && best._payOut > 0)
            {
                results.Add(best);
            }
        }
        results.AddRange(raw._scatter);
        return results;
    }

    private void AddCandidate(List<PaylineResult> candidates, PaylineResult result, double payout, PayoutTable.Entry entry, SymbolSpriteData[][] board, int[] rows)
    {
        result._payOut = payout;
        result._processPaylineData = new ProcessPaylineData(board, rows, result._symbol);
        _model.InvokeOnProcessPayout(entry, result._processPaylineData);
        candidates.Add(result);
    }

    /// <summary>
    /// How many reels from the left the payline matches the entry on, and the symbol that won: the
    /// first of the entry's own symbols on the line. A run of substitutes alone pays only their own
    /// entry.
    /// </summary>
    private int CountFromLeft(SymbolSpriteData[][] board, int[] rows, PayoutTable.Entry entry, out SymbolValue symbol)
    {
        symbol = entry._source._symbols[0];
        bool exact = false;
        int count = 0;
        for (int reel = 0; reel < rows.Length && reel < board.Length; reel++)
        {
            SymbolValue value = board[reel][rows[reel]]._symbolValue;
            if (!Matches(value, entry, reel))
            {
                break;
            }
            if (!exact && entry._source._symbols.Contains(value))
            {
                symbol = value;
                exact = true;
            }
            count++;
        }
        return exact ? count : 0;
    }

    /// <summary>
    /// Whether the symbol on this reel counts for the entry: one of its symbols, or a substitute for
    /// one of them.
    /// </summary>
    private bool Matches(SymbolValue value, PayoutTable.Entry entry, int reel)
    {
        if (entry._source._symbols.Contains(value))
        {
            return true;
        }
        foreach (SubstitutionInfo sub in _substitutionData._symbols)
        {
            if (sub._symbol != value)
            {
                continue;
            }
            foreach (SymbolValue symbol in entry._source._symbols)
            {
                if (sub.SubstitutesFor(symbol, reel))
                {
                    return true;
                }
            }
        }
        return false;
    }

    private static int[] ReelIndexes(int count)
    {
        int[] reels = new int[count];
        for (int i = 0; i < count; i++)
        {
            reels[i] = i;
        }
        return reels;
    }

    #endregion
}
