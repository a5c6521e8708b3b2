/*
 * Sorts debug buttons into two columns by index: indices 0 through _itemsPerSide go to _leftSide,
 * which is 13 buttons with the default 12, and the rest go to _rightSide.
 */
using UnityEngine;
using System.Collections.Generic;

public class DebugPage : MonoBehaviour 
{
	public RectTransform _leftSide;
	public RectTransform _rightSide;
	public RectTransform _mid;

	public int _itemsPerSide = 12;

	void Awake()
	{
	}
	
	// Use this for initialization
	public void Setup(List<DebugButton> buttons) 
	{
		for (int i=0; i<buttons.Count; i++)
		{
			RectTransform parent = i <= _itemsPerSide ? _leftSide : _rightSide; 
			DebugButton button = buttons[i];
			if (button == null)
			{
				// Null entries are skipped but still count toward the column split.
				continue;
			}
			button.transform.SetParent(parent, false); 
		}
	}
}
