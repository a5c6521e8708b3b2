/*
 * Editor-creatable asset that keeps a list of board tests for one theme id. AddTest appends
 * without checking for duplicates.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu]
public class SlotMachineSimulatorBoardTestAsset : ScriptableObject {

	public string _themeId;
	public List<SlotMachineSimulatorBoardTest> _tests;

	public SlotMachineSimulatorBoardTestAsset()
	{
		_tests = new List<SlotMachineSimulatorBoardTest>();
	}

	public void AddTest(SlotMachineSimulatorBoardTest test)
	{
		_tests.Add(test);
	}
}
