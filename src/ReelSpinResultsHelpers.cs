using UnityEngine;

/// <summary>
/// Easy access to functionality for controlling spins
/// </summary>
public static class ReelSpinResultsHelpers {
	/// <summary>
	/// Add win info for the spin that is being displayed.
	/// </summary>
	/// <param name="winAmount">Win amount</param>
	/// <param name="featureWin">Feature win</param>
	/// <param name="resetWin">Reset the win after adding it</param>
	/// <param name="numFreeSpins">Number of free spins</param>
	public static void AddWinInfo(double winAmount, bool featureWin = false, bool resetWin = false, int numFreeSpins = 0) {
		// Does nothing when no results writer exists; numFreeSpins is never forwarded.
		if(ReelSpinResultsWriter.instance != null) {
			ReelSpinResultsWriter.instance.AddWinInfo(winAmount, featureWin);
			if(resetWin) {
				// Runs after the win is added, so the added amount is recorded first and then
				// cleared.
				ReelSpinResultsWriter.instance.ResetWin();
			}
		}
	}

	public static void CalculateSpinInfo() {
		if(ReelSpinResultsWriter.instance != null) {
			// Always passes zero to the writer.
			ReelSpinResultsWriter.instance.CalculateSpinInfo(0d);
		}
	}

	public static void ResetWin(bool newSuspenseMethodWrite, bool generateBoardIndexInfo) {
		// Unlike the other helpers this has no null check, so the manager must exist;
		// generateBoardIndexInfo is never read.
		ReelSpinManager.instance.ResetWin();
		if(newSuspenseMethodWrite && ReelSpinResultsWriter.instance != null) {
			ReelSpinResultsWriter.instance.ResetWin();
		}
	}
}
