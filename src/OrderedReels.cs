using System.Collections.Generic;
using URandom;

/// <summary>
/// One set of reel strips ("normal", "free" or a named set) with the strip position of each reel.
/// Strip indexes grow downwards on screen: at position p a reel shows strip[p] in its top (extra)
/// row, strip[p + 1] below it, and so on. Spinning forwards (downwards) brings strip[p - 1] in at
/// the top, so the position goes down by one symbol at a time, and a reel that stops at p shows the
/// board built for p.
/// </summary>
public class OrderedReels
{
    /// <summary>
    /// A symbol of a strip as it enters the reel view while spinning.
    /// </summary>
    public class SymbolData
    {
        public SymbolValue _value;
        public int _tallPosition;
        public int _reelStripPosition;
        public int _tallHeight;
    }

    public string _reelName;
    public List<List<SymbolValue>> _symbols = new List<List<SymbolValue>>();
    /// <summary>
    /// Per reel and strip index: the segment of a tall symbol there (0 at its bottom), or -1.
    /// </summary>
    public List<int[]> _tallPositions = new List<int[]>();
    public List<int> _spinningPositions = new List<int>();
    public bool _useWeights;
    /// <summary>
    /// Per reel: strip positions, each as often as its weight.
    /// </summary>
    public List<ShuffleBagCollection<int>> _weightsShuffleBags = new List<ShuffleBagCollection<int>>();

    private SlotMachineModel _model;
    private List<int[]> _tallHeights = new List<int[]>();

    public OrderedReels(SlotMachineModel model, string name)
    {
        _model = model;
        _reelName = name;
    }

    public void SetSymbols(int reelId, List<SymbolValue> symbols, int tallSymbolHeight, List<int> weights, List<SymbolValue> ignoredSymbols)
    {
        while (_symbols.Count <= reelId)
        {
            _symbols.Add(null);
            _tallPositions.Add(null);
            _tallHeights.Add(null);
            _spinningPositions.Add(0);
            _weightsShuffleBags.Add(null);
        }

        _symbols[reelId] = new List<SymbolValue>(symbols);
        int count = symbols.Count;
        _tallPositions[reelId] = new int[count];
        _tallHeights[reelId] = new int[count];
        for (int i = 0; i < count; i++)
        {
            _tallPositions[reelId][i] = -1;
        }

        if (_model._themeConfig != null && _model._themeConfig._useTallSymbols && tallSymbolHeight > 1)
        {
            // Runs of one symbol make tall symbols of tallSymbolHeight; what is left of a run stays
            // as single symbols.
            int start = 0;
            while (start < count)
            {
                int end = start;
                while (end + 1 < count && symbols[end + 1] == symbols[start])
                {
                    end++;
                }
                bool ignored = ignoredSymbols != null && ignoredSymbols.Contains(symbols[start]);
                int runLength = end - start + 1;
                for (int i = 0; !ignored && i + tallSymbolHeight <= runLength; i += tallSymbolHeight)
                {
                    for (int k = 0; k < tallSymbolHeight; k++)
                    {
                        _tallPositions[reelId][start + i + k] = tallSymbolHeight - 1 - k;
                        _tallHeights[reelId][start + i + k] = tallSymbolHeight;
                    }
                }
                start = end + 1;
            }
        }

        UnityRandom rnd = _model._brain._secureRnd ?? _model._brain._rnd;
        ShuffleBagCollection<int> bag = new ShuffleBagCollection<int>(rnd._rand);
        bool weighted = weights != null && weights.Count == count;
        for (int i = 0; i < count; i++)
        {
            bag.Add(i, weighted ? weights[i] : 1);
        }
        _weightsShuffleBags[reelId] = bag;
        _useWeights |= weighted;
    }

    public void SetPosition(int reelId, int position)
    {
        _spinningPositions[reelId] = Wrap(reelId, position);
    }

    public int SymbolsCount(int reelId)
    {
        return _symbols[reelId].Count;
    }

    public void AdvanceNumeric(int reelId, int diff)
    {
        SetPosition(reelId, _spinningPositions[reelId] + diff);
    }

    /// <summary>
    /// Moves the reel one symbol and gives the symbol that enters the view: at the top when spinning
    /// forwards, at the bottom when spinning backwards.
    /// </summary>
    public SymbolData Advance(int reelId, SlotMachineModel model, bool backwards)
    {
        ReelsConfig.Reel reel = model._reelsConfig._Reels[reelId];
        int index;
        if (backwards)
        {
            AdvanceNumeric(reelId, 1);
            index = Wrap(reelId, _spinningPositions[reelId] + reel._NumTotalSymbols - 1);
        }
        else
        {
            AdvanceNumeric(reelId, -1);
            index = _spinningPositions[reelId];
        }

        return new SymbolData
        {
            _value = _symbols[reelId][index],
            _tallPosition = _tallPositions[reelId][index],
            _reelStripPosition = index,
            _tallHeight = _tallHeights[reelId][index]
        };
    }

    /// <summary>
    /// Recounts the tall symbols of the count strip positions from topPosition down (the visible rows
    /// of a reel): each run of one symbol there, up to maxHeight long, is one symbol as tall as the
    /// run, so a symbol cut by the edge of the view is shortened.
    /// </summary>
    public void UpdateTallPositions(int reelId, int count, int topPosition, int maxHeight, List<SymbolValue> ignoredSymbols)
    {
        List<SymbolValue> strip = _symbols[reelId];
        int i = 0;
        while (i < count)
        {
            int index = Wrap(reelId, topPosition + i);
            int runLength = 1;
            while (i + runLength < count && runLength < maxHeight && strip[Wrap(reelId, topPosition + i + runLength)] == strip[index])
            {
                runLength++;
            }
            bool tall = runLength > 1 && (ignoredSymbols == null || !ignoredSymbols.Contains(strip[index]));
            for (int k = 0; k < runLength; k++)
            {
                int at = Wrap(reelId, topPosition + i + k);
                _tallPositions[reelId][at] = tall ? runLength - 1 - k : -1;
                _tallHeights[reelId][at] = tall ? runLength : 0;
            }
            i += runLength;
        }
    }

    /// <summary>
    /// The count rows of a reel at strip position, bottom row first (so the top row, strip[position],
    /// comes last), and the row just below them.
    /// </summary>
    public List<SymbolSpriteData> GetSymbolsAtPosition(int position, int reelId, int count, ref SymbolSpriteData extraBottom)
    {
        List<SymbolSpriteData> result = new List<SymbolSpriteData>(count);
        for (int i = count - 1; i >= 0; i--)
        {
            result.Add(MakeSpriteData(reelId, Wrap(reelId, position + i)));
        }
        extraBottom = MakeSpriteData(reelId, Wrap(reelId, position + count));
        return result;
    }

    /// <summary>
    /// On strips with blank (None) symbols between the others: true when moving the reel to position
    /// would bring the blank that enters next against the blank now at the top of the view.
    /// </summary>
    public bool WouldPutBlankSymbolsTogether(int reelId, int position)
    {
        SymbolValue top = _symbols[reelId][_spinningPositions[reelId]];
        SymbolValue entering = _symbols[reelId][Wrap(reelId, position - 1)];
        return top == SymbolValue.None && entering == SymbolValue.None;
    }

    private SymbolSpriteData MakeSpriteData(int reelId, int index)
    {
        SymbolSpriteData data = new SymbolSpriteData(_symbols[reelId][index]);
        data._reelStripPosition = index;
        data._tallSymbolPosition = _tallPositions[reelId][index];
        if (_tallHeights[reelId][index] > 0)
        {
            data._tallSymbolHeight = _tallHeights[reelId][index];
        }
        return data;
    }

    private int Wrap(int reelId, int position)
    {
        int count = _symbols[reelId].Count;
        position %= count;
        return position < 0 ? position + count : position;
    }
}
