/*
 * Tracks a persistent jackpot for the current slot theme during play. Init selects the theme in
 * PresistentJackpotModel, loads its data and subscribes to the model's spin event. Each non-free
 * spin adds the bet to the model, records where tracked symbols landed, and counts at most one
 * trigger per spin. _triggered is set once the trigger count reaches the maximum. The view reads
 * _percent, _symbolPositions and _triggered after the reels stop, and calls UseNextJackpot after a
 * win. State is flushed to persisted data except while the simulator runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public sealed class PresistentJackpotMechanics : CustomMechanics
{
	/// <summary>
	/// Grid coordinates of one tracked symbol on the final board: _row is the outer board index and
	/// _col the inner one. Both stay -1 until set.
	/// </summary>
	public class SymbolPosition
	{
		public SymbolValue _symbolValue;
		public int _row = -1;
		public int _col = -1;
	}

	public List<SymbolValue> _trackedSymbols = new List<SymbolValue>();

	public bool _triggered { get; private set; }
	public PresistentJackpotModel.Data _data { get; private set; }
	public float _percent { get; private set; }

	public List<SymbolPosition> _symbolPositions { get; private set; }

	protected override void Init()
	{
		_triggered = false;

		_symbolPositions = new List<SymbolPosition>();

		_model.OnSpinReels += OnSpinReels;

		//Grab current jackpot data
		PresistentJackpotModel.SetCurrentTheme(_model._themeConfig._id);
		_data = PresistentJackpotModel.GetJackpotData();
		
		if (_data == null)
		{
			ZENLANIX.Debug.LogError("No persistent jackpot data for theme " + _model._themeConfig._id);
		}
		else
		{
			if (_data._jackpotValue == 0)
			{
				// A fresh theme starts with a jackpot of 8 times the bet at index 0, so a first
				// bet of 1000 seeds 8000.
				_data._jackpotValue = 8d * _model.GetBetAmountForIndex(0);
				_data._prevJackpotValue = _data._jackpotValue;
			}
		}

		//Update percentage
		_percent = PresistentJackpotModel.TrackTrigger(0);
	}

	public override void Unload()
	{
		_model.OnSpinReels -= OnSpinReels;
	}

	public void UseNextJackpot()
	{
		_data._prevJackpotValue = _data._jackpotValue;
		// The next jackpot is 8 times the average bet since the last reset. For example, 50000 bet
		// over 100 spins averages 500, giving 4000.
		_data._jackpotValue = (_data._totalAmount / _data._numSpins) * 8d;
		_data._prevNumSpins = _data._numSpins;
		_data._prevTotalAmount = _data._totalAmount;
		_data._triggerCount = 0;
		_data._maxTriggerCount = 30;
		_data._numSpins = 0;
		_data._totalAmount = 0;

		_percent = 0;

		PresistentJackpotModel.Flush();
	}

	void OnSpinReels()
	{
		// Cleared on every spin, including free spins, so the view finds nothing to animate or
		// award when the early return below is taken.
		_triggered = false;
		_symbolPositions.Clear();

		//Bonus game support
		if (_model._isFreeSpinningOrWonFreeSpins)
			return;

		SymbolSpriteData[][] symbols = _model._symbolCollectionManagerModel._finalBoard;

		PresistentJackpotModel.TrackSpin((double)_model._lastBetAmount);

		//Check for tracked symbols on final board
		bool updateBar = false;
		for (int i = 0; i < symbols.Length; i++)
		{
			for (int j = 0; j < symbols[i].Length; j++)
			{
				SymbolValue symbolVal = symbols[i][j]._symbolValue;
				// Every matching cell is recorded, but updateBar only makes TrackTrigger run once.
				// Three sevens on one board still add a single trigger.
				if (_trackedSymbols.Contains(symbolVal))
				{
					updateBar = true;

					SymbolPosition position = new SymbolPosition();
					position._col = j;
					position._row = i;
					position._symbolValue = symbolVal;
					_symbolPositions.Add(position);
				}
			}
		}

		if (updateBar)
		{
			_percent = PresistentJackpotModel.TrackTrigger();
		}

		//Check if jackpot is trigger
		if (_data != null && _data._triggerCount >= _data._maxTriggerCount)
		{
			_triggered = true;
		}

		//Flush to persisted data
		if (!_model.SimulatorRunning())
		{
			PresistentJackpotModel.Flush();
		}
	}
}
