using System.Collections.Generic;

/// <summary>
/// What a machine pays, as multiples of the bet, by how many matching symbols: one entry for a
/// symbol, or for a group whose symbols count together ("ANY BAR"). Scatter entries count their
/// symbols anywhere on the board, the others left to right on a payline.
/// </summary>
public class PayoutTable
{
    /// <summary>
    /// The symbols an entry pays for, and the name a group shows in the paytable.
    /// </summary>
    public class Source
    {
        public string _name;
        public List<SymbolValue> _symbols = new List<SymbolValue>();
    }

    public class Entry
    {
        public Source _source = new Source();
        /// <summary>
        /// _payouts[i] pays for i + 1 matching symbols.
        /// </summary>
        public float[] _payouts;
        public bool _scatter;
        /// <summary>
        /// The fewest symbols that make a result (a scatter may make one that pays nothing, like the
        /// free-spin and bonus symbols).
        /// </summary>
        public int _minCount;

        public bool _isGroup
        {
            get { return _source._symbols.Count > 1; }
        }

        /// <summary>
        /// The pay for count symbols (as written in the table, without float noise); counts beyond
        /// the table pay its last entry.
        /// </summary>
        public double GetPayout(int count)
        {
            if (count <= 0 || _payouts.Length == 0)
            {
                return 0d;
            }
            return (double)(decimal)_payouts[System.Math.Min(count, _payouts.Length) - 1];
        }
    }

    public List<Entry> _entries = new List<Entry>();

    public bool ContainsPayout(SymbolValue symbol)
    {
        return GetPayout(symbol) != null;
    }

    /// <summary>
    /// The entry of the symbol alone, or null.
    /// </summary>
    public Entry GetPayout(SymbolValue symbol)
    {
        for (int i = 0; i < _entries.Count; i++)
        {
            Entry entry = _entries[i];
            if (!entry._isGroup && entry._source._symbols.Contains(symbol))
            {
                return entry;
            }
        }
        return null;
    }

    public List<Entry> GetGroupPayouts()
    {
        return _entries.FindAll(e => e._isGroup);
    }
}
