/*
 * Stores a reel board as plain symbol values, together with its payout, bet and notes, so board
 * tests can be serialized. SymbolArray wraps each row because Unity's serializer does not handle
 * jagged arrays.
 */
using UnityEngine;

[System.Serializable]
public class SymbolArray
{
	public SymbolValue[] s;

	public SymbolArray() {}
	
	public SymbolArray(int count)
	{
		s = new SymbolValue[count];
	}
}

[System.Serializable]
public class SlotMachineSimulatorBoardTest
{
	[SerializeField]
	public SymbolArray[] _board;
	public double _payOut;
	public double _betAmount;
	public string _userNotes;

	public SlotMachineSimulatorBoardTest()
	{
	}

	/// <summary>
	/// Copies only each cell's _symbolValue. Rows may differ in length: each SymbolArray takes its
	/// own row's size, so rows of 5 and 3 give s arrays of length 5 and 3.
	/// </summary>
	public SlotMachineSimulatorBoardTest(SymbolSpriteData[][] board, double payOut, double betAmount, string userNotes = "")
	{
		_payOut = payOut;
		_userNotes = userNotes;
		_betAmount = betAmount;

		int totalSets = board.Length;
		_board = new SymbolArray[totalSets];
		for (int i = 0; i < totalSets; i++)
		{
			int totalReels = board[i].Length;
			SymbolArray arr = new SymbolArray(totalReels);
			_board[i] = arr;

			for (int j = 0; j < totalReels; j++)
			{
				arr.s[j] = board[i][j]._symbolValue;
			}
		}
	}
}
