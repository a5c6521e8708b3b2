/*
 * Computes the world positions that a payline line or highlight passes through, plus a text key,
 * for one winning payline. The PaylineResult constructor passes the result's symbol rows and reel
 * indexes to Setup. The params constructor passes rows only, so reel i is taken as column i.
 * In-a-row matches, and the params case, which has no result, get an extra anchor half a symbol
 * width beyond each end; other matches get one position per symbol. Every position has z forced to
 * 0 and is copied from ReelManagerView's symbols at construction time.
 */
using UnityEngine;

public class PaylineSymbolPositions
{
    public const float Z = 0f;

    public PaylineResult _paylineResult;

    public int[] _symbols;
    public int[] _reelPositions;
    public Vector3[] _positions;

    public string _string;

    public PaylineSymbolPositions(PaylineResult result)
    {
        _paylineResult = result;
        Setup(_paylineResult._symbolPositions, _paylineResult._reelPositions);
    }

    public PaylineSymbolPositions(params int[] symbols)
    {
        Setup(symbols);
    }

    /// <summary>
    /// This reads the result's reel indexes, so it needs an instance built from a PaylineResult;
    /// idx indexes _symbols, not _positions.
    /// </summary>
    public ReelSymbol GetSymbolForIdx(int idx)
    {
        return ReelManagerView.instance.GetSymbols(_paylineResult._reelPositions[idx], false)[_symbols[idx]];
    }

    private void Setup(int[] symbols, int[] reelPositions = null)
    {
        _symbols = symbols;
        _reelPositions = reelPositions;
        _string = string.Empty;
        
        if (_paylineResult == null || _paylineResult._match == PaylineResultMatchType.InARow)
        {
            float halfSymbolWidth = SlotMachine.instance._themeConfig._SymbolSize.x / 2f;
            // Two extra slots hold the end anchors: for 3 symbols the layout is [left anchor, s0,
            // s1, s2, right anchor], 5 entries in all.
            _positions = new Vector3[_symbols.Length + 2];
            // The left anchor uses the first reel position, or reel 0 when none are given.
            _positions[0] = GetSymbolPosition(reelPositions != null ? reelPositions[0] : 0, _symbols[0]);
            _positions[0].x -= halfSymbolWidth;
            _positions[0].z = 0f;
            for (int i = 0; i < _symbols.Length; i++)
            {
                if (reelPositions != null)
                {
                    _positions[i+1] = GetSymbolPosition(reelPositions[i], _symbols[i]);
                }
                else
                {
                    _positions[i+1] = GetSymbolPosition(i, _symbols[i]);
                }
                _positions[i+1].z = 0f;
            }

            if (reelPositions != null)
            {
                _positions[_symbols.Length + 1] = GetSymbolPosition(reelPositions[_symbols.Length - 1], _symbols[_symbols.Length - 1]);
            }
            
            else
            {
                _positions[_symbols.Length + 1] = GetSymbolPosition(_symbols.Length - 1, _symbols[_symbols.Length - 1]);
            }

            _positions[_symbols.Length + 1].x += halfSymbolWidth;
            _positions[_symbols.Length + 1].z = 0f;

            // The key is "r" plus the rows joined together, e.g. rows {1,0,2} give "r102".
            _string = "r";
            for (int i = 0; i < _symbols.Length; i++)
            {
                _string += _symbols[i].ToString();
            }
        }
        else
        {
            if (_symbols == null)
            {
                _positions = new Vector3[0];
            }
            else
            {
               
                // This branch uses GetSymbolPositions rather than each symbol's GetPosition and
                // adds no anchors; a null symbol array yields an empty array.
                _positions = new Vector3[_symbols.Length];
                for (int i = 0; i < _symbols.Length; i++)
				{
					_positions[i] = ReelManagerView.instance.GetSymbolPositions(_paylineResult._reelPositions[i], false)[_symbols[i]];
                    _positions[i].z = 0f;
                }
                
                // The key lists reel,row pairs, e.g. reels {0,2} and rows {1,3} give "s_0,1_2,3".
                System.Text.StringBuilder sb = new System.Text.StringBuilder("s");
                for (int i = 0; i < _symbols.Length; i++)
				{
					sb.Append("_" + _paylineResult._reelPositions[i] + "," + _symbols[i]);
                }

                _string = sb.ToString();
            }
        }
    }

    private Vector3 GetSymbolPosition(int reel, int pos)
    {
        return ReelManagerView.instance.GetSymbols(reel, false)[pos].GetPosition(true);
    }
}
