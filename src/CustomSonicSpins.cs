/*
 * Decides each spin whether an animal is captured and counts captures toward a bonus. After spin
 * results are processed, a capture is triggered in one of two ways: every configured animal symbol
 * is visible on the board, or a random roll falls under the capture chance. A capture writes bet
 * times the animal modifier into the spin summary under ANIMAL_MECHANIC_KEY. At end of spin that
 * value is read back, stored in the next array slot and announced. When the count of captures
 * reaches the number needed, the summary gets one minigame play and counting restarts.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Use server response for whether to use capture animal or whether to use custom animal behaviour
/// </summary>
public class CustomSonicSpins : CustomMechanics
{
	/// <summary>
	/// Shared by the post-process handler that writes the value and the end-of-spin handler that
	/// reads it back.
	/// </summary>
	public readonly static string ANIMAL_MECHANIC_KEY = "animalValue";

	public SonicTuning _tuning;

	public Action<AnimalData> OnNewAnimalCaptured;

	double[] _capturedAnimals;
	int _currentAnimal;
	public bool _triggered;

	/// <summary>
	/// Integer count over a float, so 2 of 5 needed gives 0.4; it drops back to 0 when the bonus
	/// triggers.
	/// </summary>
	public float BonusProgress {
		get {
			return _currentAnimal / (float)_tuning._animalsNeededForBonus;
		}
	}

	protected override void Init()
	{
		base.Init();

		SonicTuning.instance = _tuning;

		PredefinedReelIndexController._enableIndexes = _tuning._useServerReelIndexes;

		_model.OnPostProcessSpinResults += OnPostProcessSpinResults;
		_model.OnEndOfSpin += ModelOnEndOfSpin;

		// One slot per animal needed, each pre-filled with the default value, so GetAnimalBonus
		// counts defaults for slots not yet captured.
		_capturedAnimals = new double[_tuning._animalsNeededForBonus];

		for ( int i = 0; i < _tuning._animalsNeededForBonus; i++ )
		{
			_capturedAnimals[i] = SonicTuning.instance._defaultAnimalValue;
		}
	}
	
	public override void Unload() {
	    base.Unload();
	    _model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
	    _model.OnEndOfSpin -= ModelOnEndOfSpin;
	}

	/// <summary>
	/// Sums every slot; slots are not cleared when the index wraps, so values from the previous
	/// cycle stay until overwritten.
	/// </summary>
	public double GetAnimalBonus()
	{
		double animalValue = 0;

		for ( int i = 0, iMax = _capturedAnimals.Length; i < iMax; i++ )
		{
			double animalBonus = _capturedAnimals[i];
			animalValue += animalBonus;
		}

		return animalValue;
	}

	void ModelOnEndOfSpin()
	{
		SpinResultSummary summary = _model._currentSpinResultSummary;

		double animalValue = summary.GetMechanicData<double>( ANIMAL_MECHANIC_KEY );

		// A zero or negative value records nothing and does not advance the index.
		if ( animalValue > 0 )
		{
			_capturedAnimals[_currentAnimal] = animalValue;

			if ( OnNewAnimalCaptured != null )
			{
				OnNewAnimalCaptured( new AnimalData( _currentAnimal, animalValue ) );
			}
			_currentAnimal++;

		    // With 3 needed, the third capture writes slot 2, the index becomes 3, and then the
		    // summary gets one minigame play and the index resets to 0.
		    if (_currentAnimal >= _tuning._animalsNeededForBonus)
		    {
		        summary._minigamePlays = 1;
		        _currentAnimal = 0;
		    }
		}
	}

	void OnPostProcessSpinResults( List<PaylineResult> results, SpinResultSummary summary, SymbolSpriteData[][] board )
	{
		_triggered = false;
		// Every symbol in _animalSymbols must be unique, because Dictionary.Add throws on a
		// duplicate key.
		if (_tuning._useTigerMechanicForAnimals) {
			Dictionary<SymbolValue, bool> keyPresses = new Dictionary<SymbolValue, bool>();
			for ( int i = 0; i < _tuning._animalSymbols.Length; ++i )
			{
				keyPresses.Add( _tuning._animalSymbols[i], false );
			}

			for ( int i = 0; i < board.Length; ++i )
			{
				for ( int j = 0; j < board[i].Length; ++j )
				{
					var s = board[i][j]._symbolValue;
					if (keyPresses.ContainsKey(s)) {
						keyPresses[s] = true;
					}                    
				}
			}

			// True when no symbol is still unseen. With an empty _animalSymbols list, Any finds
			// nothing, so every spin triggers.
			var noIndexes = !keyPresses.Values.Any(b => !b);
			
			if( noIndexes ) {
				_triggered = true;
			}
		} else if (UnityEngine.Random.value < _tuning._captureAnimalChance) {
			_triggered = true;
		}

		if ( _triggered )
		{
			// For example, a bet of 10 with a modifier of 0.5 stores 5.
			var animalModifier = SonicTuning.instance._animalBetMod;
			var animalValue = _model._lastBetAmount * animalModifier;
			summary.SetMechanicData<double>( ANIMAL_MECHANIC_KEY, animalValue );
		}
	}
}
