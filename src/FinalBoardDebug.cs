/*
 * Shows a text grid of the slot machine's last final board, with one reel object per column and
 * one text symbol per cell. Start builds the grid and subscribes Populate to the model's
 * OnEndOfSpin, so the grid rebuilds after each spin; OnDestroy unsubscribes, which requires
 * SlotMachine.instance to still exist. Each Populate destroys the previous reel objects and
 * recreates them from the model's board.
 */
using UnityEngine;
using System.Collections.Generic;

public class FinalBoardDebug : MonoBehaviour 
{
	public CanvasGroup _canvasGroup;
	public Transform _contentRoot;
	public GameObject _reelPrefab;
	public TextBoxProxy _symbolPrefab;

    SymbolSpriteData[][] _finalBoard;
	List<GameObject> _reels;

	//---------------------------------------------------------------------

	void Start()
	{
		Populate();
		SlotMachine.instance._model.OnEndOfSpin += Populate;
	}

	//---------------------------------------------------------------------

	void OnDestroy()
	{
		SlotMachine.instance._model.OnEndOfSpin -= Populate;
	}

	//---------------------------------------------------------------------

	void GetBoard()
	{
		_finalBoard = SlotMachine.instance._model._symbolCollectionManagerModel._finalBoard;
	}

	//---------------------------------------------------------------------

	public void ToggleExpandCollapse()
	{
		_contentRoot.gameObject.SetActive(!_contentRoot.gameObject.activeSelf);
	}

	//---------------------------------------------------------------------

	public void ToggleTransparent()
	{
		// Compares alpha to exactly 1, so 1 becomes 0.7 and any other value becomes 1.
		_canvasGroup.alpha = (_canvasGroup.alpha == 1f) ? .7f : 1f;
	}

	//---------------------------------------------------------------------

	public void Populate()
	{
		GetBoard();

		// Before any spin produces a board, the previous grid stays unchanged.
		if (_finalBoard == null)
		{
			return;
		}

		if (_reels != null) {
			foreach (GameObject o in _reels) {
				Destroy(o);
			}
		}
		_reels = new List<GameObject>();
		for (int i = 0; i < _finalBoard.Length; ++i) {
			_reels.Add(Instantiate(_reelPrefab));
			_reels[i].transform.SetParent(_contentRoot, false);
			// The view symbols are indexed by the board row, so each view reel needs at least as
			// many symbols as its board column.
			ReelSymbol[] view = ReelManagerView.instance.GetSymbols(i, false);
			for (int j = 0; j < _finalBoard[i].Length; ++j) {
				TextBoxProxy symbol = Instantiate(_symbolPrefab);
				SymbolValue symbolValue = _finalBoard[i][j]._symbolValue;
				Symbol symbolModel = SlotMachine.instance._model._symbolCollectionManagerModel.GetSymbolForSymbolId(symbolValue);
				// Appends to whatever text the instantiated prefab copy already holds.
				symbol.text += symbolModel._name + "\n" + symbolValue;
				if (view [j]._TallPos > -1) {
					symbol.text +=  "\n" + view[j]._SymbolValue + "\n_tallPos: " + view[j]._TallPos;
				}
				symbol.transform.SetParent(_reels[i].transform, false);
			}
		}
	}

	public void Hide()
	{
		// Destroying the object triggers OnDestroy, which unsubscribes from OnEndOfSpin.
		Destroy(gameObject);
	}
}
