/*
 * At initialization, replaces the spin resolver's substitution table with four fixed entries for
 * Mid2 to Mid5. Each entry lists the other three as exceptions. Mid3, Mid4 and Mid5 also carry a
 * reel list holding 1.
 */
using UnityEngine;
using System.Collections.Generic;
using FC;

/// <summary>
/// Allows overwriting existing normal mechanic behaviour and add new mechanics for the slot machine
/// </summary>

public sealed class CustomSubstitutions : CustomMechanics
{
	protected override void Init()
	{
		FC.Debug.LogError("CustomSubstitutions");
		var data = new SlotMachineSpinResolverModel.SubstitutionData();
		data.Add(new SlotMachineSpinResolverModel.SubstitutionInfo() { _symbol = SymbolValue.Mid2, _except = new HashSet<SymbolValue>() { SymbolValue.Mid3, SymbolValue.Mid4, SymbolValue.Mid5 } });
		data.Add(new SlotMachineSpinResolverModel.SubstitutionInfo() { _symbol = SymbolValue.Mid3, _except = new HashSet<SymbolValue>() { SymbolValue.Mid2, SymbolValue.Mid4, SymbolValue.Mid5 }, _reels = new List<int>() { 1 } });
		data.Add(new SlotMachineSpinResolverModel.SubstitutionInfo() { _symbol = SymbolValue.Mid4, _except = new HashSet<SymbolValue>() { SymbolValue.Mid2, SymbolValue.Mid3, SymbolValue.Mid5 }, _reels = new List<int>() { 1 } });
		data.Add(new SlotMachineSpinResolverModel.SubstitutionInfo() { _symbol = SymbolValue.Mid5, _except = new HashSet<SymbolValue>() { SymbolValue.Mid2, SymbolValue.Mid3, SymbolValue.Mid4 }, _reels = new List<int>() { 1 } });

		// Clear runs before AddRange, so any substitutions set up earlier are dropped and only
		// these four remain.
		_model._spinResolver._substitutionData._symbols.Clear();
		_model._spinResolver._substitutionData._symbols.AddRange(data._symbols);
	}
}
