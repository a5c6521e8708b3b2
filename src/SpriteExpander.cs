/*
 * Runs once at start, also in edit mode, to stretch background sprites to the camera's screen
 * width: sliced and tiled sprites get a width 40 units wider than the screen, and a plain sprite
 * is scaled through ThemeBackgroundExpander.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SpriteExpander : MonoBehaviour 
{
	public tk2dSlicedSprite _slicedSprite;
	public tk2dTiledSprite _tiledSprite;
	public tk2dSprite _regularSprite;

	public bool _centered;

	public bool _preserveAspectRatio = true;

	private void Start()
	{
		if(_slicedSprite != null)
		{
			Vector2 vec = _slicedSprite.dimensions;

			vec.x = Mathf.Round(tk2dCamera.Instance.ScreenExtents.width) + 40.0f;
			_slicedSprite.dimensions = vec;

			// When not centered and the width reaches 1024, the sprite shifts left by half the
			// excess over 1024; e.g. width 1176 gives x -76.
			if(_centered == false && vec.x >= 1024)
			{
				Vector3 pos = _slicedSprite.transform.localPosition;
				pos.x = Mathf.Round((1024.0f - vec.x) / 2.0f);
				_slicedSprite.transform.localPosition = pos;
			}
		}

		if(_tiledSprite != null)
		{
			Vector2 vec = _tiledSprite.dimensions;
			vec.x = Mathf.Round(tk2dCamera.Instance.ScreenExtents.width) + 40.0f;
			_tiledSprite.dimensions = vec;

			if(_centered == false && vec.x >= 1024)
			{
				Vector3 pos = _tiledSprite.transform.localPosition;
				pos.x = Mathf.Round((1024.0f - vec.x) / 2.0f);
				_tiledSprite.transform.localPosition = pos;
			}
		}


		if(_regularSprite != null)
		{
			ThemeBackgroundExpander.Expand(_regularSprite, _preserveAspectRatio);
		}
	}
}
