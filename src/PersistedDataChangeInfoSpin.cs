/*
 * Asynchronous spin change record with bet index, theme, tournament and spend data, and the spin's
 * symbols as a JSON string.
 */
using System;
using JsonFx.Json;

public class PersistedDataChangeInfoSpin: PersistedDataChangeInfoBase {
	/// <summary>
	/// Reduced form of a Symbol that keeps only its name and value for serialization.
	/// </summary>
	public class LightSymbol {
		public string _name;
		public SymbolValue _value;

		public LightSymbol(Symbol s) {
			_name = s._name;
			_value = s._value;
		}
	}

	public int _betAmountIdx;   // selected bet amout
	public int _dynamicTuningIndex;
	public string _theme;
	public string _lightSymbolsStr;
	public DateTime _updateTime;
	public PromoResponse _bonusExperiencePromo;
	public string _forcedWinsJson;
	public bool _inTournament;
	public Tournament _tournamentData;
	public float _usdSpentToday;
	public float _usdSpentTotal;
	public float _timeSinceSessionStart;
	public bool _isDynamicTuningPromoActive;
	public double _freeSpinPayout;
	public string _spinLog;

	public PersistedDataChangeInfoSpin() {
		_isAsync = true;
	}

	/// <summary>
	/// Maps each Symbol to a LightSymbol in order and serializes the array with JsonFx, replacing
	/// any earlier _lightSymbolsStr.
	/// </summary>
	public void AddSymbols(Symbol[] symbols) {
		int cnt = symbols.Length;
		LightSymbol[] lightSymbols = new LightSymbol[cnt];
		for (int i = 0; i < cnt; i++) {
			lightSymbols[i] = new LightSymbol(symbols[i]);
		}
		string s = JsonWriter.Serialize(lightSymbols);
		_lightSymbolsStr = s;
    }
}
