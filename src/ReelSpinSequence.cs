/*
 * Holds one timed reel sequence: its category, an optional base sequence and sub-sequences,
 * condition blocks and one SingleReelSequence per reel. CheckSequence asks each non-null reel
 * sequence for its report and joins the non-empty ones, one per line.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// For each sequence, this object provides the main segregation for each reel.
/// </summary>
[System.Serializable]
public class ReelSpinSequence : MonoBehaviour {
	public enum ReelSpinSequenceType {
		Unassigned,
		NormalSpin,
		FeatureAnticipate,
		GenericSmall,
		GenericBig,
		ThemeSpecific,
		GenericNudge,
	}

	public string _notes;
	public ReelSpinSequenceType _type;
	public ReelSpinSequence _baseSequence;

	public bool _multiSequence;
	public List<ReelSpinSequence> _subSequences;

	public ReelSpinConditionBlock[] _conditions;

	public List<SingleReelSequence> _reelSequences;

	public bool _canAppendSequences;

	public bool _useStatsName;
	public string _statsName;

	[HideInInspector]public Dictionary<string,float> _cutTimes;

	/// <summary>
	/// Null reel entries are skipped, and an empty list or all-empty reports give an empty string.
	/// </summary>
	public string CheckSequence() {
		string s = string.Empty;
		for(int i = 0, count = _reelSequences.Count; i < count; ++i) {
			if(_reelSequences[i] != null) {
				string w = _reelSequences[i].CheckReel();
				if(w.IsNotEmpty()) {
					s += _reelSequences[i].CheckReel()+"\n";
				}
			}
		}
		return s;
	}
}
