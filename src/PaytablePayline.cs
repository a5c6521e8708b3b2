/*
 * Draws one payline in the paytable: it enables the layout prepared for the current reel
 * configuration, shows the line number and tints the grid cells the line passes through.
 */
using UnityEngine;
using System;

public class PaytablePayline : MonoBehaviour
{
	[Serializable]
	public class Layout 
    {
		public ReelsConfig.ReelsConfiguration _config;
		public UnityEngine.UI.Image[] _parts;
		public Transform _root;
	}
	public Layout[] _layouts;
	public UnityEngine.UI.Image _bg;
	public TextBoxProxy _text;
	
	[HideInInspector]
	public Transform _t;
	
	void Awake()
	{
		_t = transform;
	}
	
	/// <summary>
	/// pos holds one row index per column. Cells in _parts are grouped by column, reelCount cells
	/// each, so with three rows cell 7 is column 2, row 1, and is tinted when pos[2] is 1. Cells
	/// off the line keep their previous color.
	/// </summary>
	public void Set(int index, ReelsConfig.ReelsConfiguration reelsConfig, int[] pos, Color color)
	{
		// select layout
		Layout selectedLayout = null;
		
		foreach(Layout layout in _layouts)
		{
			if(layout._config == reelsConfig)
			{
				selectedLayout = layout;
				layout._root.gameObject.SetActive(true);
			}
			else
			{
				layout._root.gameObject.SetActive(false);
			}
		}
		
		if(selectedLayout == null)
		{
			FC.Debug.LogError("Layout is null or not supported : " + reelsConfig);
			return;
		}
		
		_text.text = index.ToString();

		// Every configuration except Config4x5 uses three rows per column.
		int reelCount = 3;
		
		if(reelsConfig == ReelsConfig.ReelsConfiguration.Default || reelsConfig == ReelsConfig.ReelsConfiguration.Config3x5_3D || reelsConfig == ReelsConfig.ReelsConfiguration.Config3x3)
		{
			reelCount = 3;
		}
		else if(reelsConfig == ReelsConfig.ReelsConfiguration.Config4x5)
		{
			reelCount = 4;
		}
		
		for(int i = 0; i < selectedLayout._parts.Length; ++i)
		{	
			int posIndex = i / reelCount;
			int symbolIndex = i % reelCount;
			
			// is this image part of the line?
			if(pos[posIndex] == symbolIndex)
			{
				selectedLayout._parts[i].color = color;
			}
		}
	}
}
