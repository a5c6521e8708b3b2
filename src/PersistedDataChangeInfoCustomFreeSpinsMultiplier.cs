/*
 * Change record carrying free-spins multipliers, plus static helpers that store or remove them in
 * the Brain's generic key-value collection.
 */
using System.Collections.Generic;

public class PersistedDataChangeInfoCustomFreeSpinsMultiplier: PersistedDataChangeInfoBase {
	public FreeSpinsWithMultipliers.Multipliers _multipliers;

	public static string STARTING_OPTION_KEY = "free_spins_with_multiplier_starting_option";
	public static string BETWEEN_SPINS_OPTION_KEY = "free_spins_multiplier_between_spins_option";

	/// <summary>
	/// Stores the same multipliers under both the starting and between-spins keys.
	/// </summary>
	public static void SetMultipliers(Brain brain, FreeSpinsWithMultipliers.Multipliers multipliers) {
		var genericKvc = brain.GetGenericKeyValueCollection();
		genericKvc.Set<FreeSpinsWithMultipliers.Multipliers>(STARTING_OPTION_KEY, multipliers);
		genericKvc.Set<FreeSpinsWithMultipliers.Multipliers>(BETWEEN_SPINS_OPTION_KEY, multipliers);
	}

	/// <summary>
	/// Removes the starting-option key from the collection.
	/// </summary>
	public static void ResetMultipliers(Brain brain) {
		var genericKvc = brain.GetGenericKeyValueCollection();
		genericKvc.Remove(STARTING_OPTION_KEY);
	}
}
