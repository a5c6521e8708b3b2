using System;
using UnityEngine;
using System.Linq;

/// <summary>
/// Allows overwriting existing normal mechanic behaviour and add new mechanics for the slot machine
/// </summary>

public sealed class CustomReelReposition : CustomMechanics
{
	public SymbolValue _replaceValue;  //The symbol that replace value should be placed on
	public int _newReelPosition;

	protected override void Init()
	{
		_model.OnAfterFinalBoardGeneration += this.OnAfterFinalBoardGeneration;
	}

	public override void Unload()
	{
		_model.OnAfterFinalBoardGeneration -= this.OnAfterFinalBoardGeneration;
	}

	void OnAfterFinalBoardGeneration()
	{
		// Only acts while free spins are running or have just been won; base game boards are left
		// as generated.
		if (_model._isFreeSpinningOrWonFreeSpins) {
			for (int i = 0, iMax = _model._reelsConfig._NumReels; i < iMax; ++i) { // For each reel
				// Any reel showing the replace symbol anywhere is moved to the fixed position, and
				// its final symbols are regenerated from there.
				if (_model._symbolCollectionManagerModel._reelSymbols [i].Contains (_replaceValue)) {
					_model._symbolCollectionManagerModel.SetReelPositionAndGenerateFinalBoardSymbols (i, _newReelPosition);
				}
			}
		}
	}
}
