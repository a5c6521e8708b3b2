/*
 * Scales a tk2d sprite up to the camera's screen width at most once per sprite, since processed
 * sprites are kept in a static set that is never cleared.
 */
using UnityEngine;
using System.Collections.Generic;

public static class ThemeBackgroundExpander 
{
	private static HashSet<tk2dSprite> _processedSprites = new HashSet<tk2dSprite>();

	public static void Expand(tk2dSprite sprite, bool preserveAspectRatio = true)
	{
		if(_processedSprites.Contains(sprite))
			return;

		_processedSprites.Add(sprite);

		Bounds b = sprite.GetCurrentSpriteDef().GetBounds();

		float camScreenWidth = tk2dCamera.Instance.ScreenExtents.width;
		
		// Only widens: e.g. bounds 800 on a 1200 screen give x scale 1.5, also applied to y when
		// keeping the aspect ratio; wider sprites are left alone but still recorded.
		if(camScreenWidth > b.size.x)
		{
			float scale0 = camScreenWidth / b.size.x;
			
			float scale1 = 1.0f;
			//If user need to keep sprite aspect ratio
			if(preserveAspectRatio)
			{
				scale1 = scale0;
			}
			sprite.scale = new Vector3(scale0, scale1, 1);
		}
	}
}
