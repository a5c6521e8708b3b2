/*
 * Keeps reel spin sequences and their condition blocks in private lists.
 */
using UnityEngine;
using System.Collections.Generic;

public class ReelSpinSequenceGroup : MonoBehaviour {

	private List<ReelSpinSequence> _sequences;
	private List<ReelSpinConditionBlock> _conditions;
}
