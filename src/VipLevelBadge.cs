/*
 * Shows a VIP level's large sprite and upper-case name. Once the VIP view singleton exists, an
 * auto-set badge shows the current level and follows level-ups until it is destroyed.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;

using UnityEngine.UI;

public class VipLevelBadge : MonoBehaviour
{
	public Image _vipLevelImage;
	public TextBoxProxy _vipLevelText;


	public bool _autoSet = false;
	
	void Start()
	{		
		StartCoroutine(WaitForLoaded());
	}

	IEnumerator WaitForLoaded()
	{
		// Polls once per frame because SetVipLevelBadge needs VipManagerView.instance for the
		// sprite.
		while (VipManagerView.instance == null)
		{
			yield return 1;
		}
		
		if (_autoSet)
		{
			SetVipLevelBadge(Brain.instance._vipManagerModel.GetCurrentLevel());
			// The handler is removed in OnDestroy.
			Brain.instance._vipManagerModel._onVipLevelUp += OnVipLevelUp;
		}
	}

	void OnVipLevelUp(int diff)
	{
		SetVipLevelBadge(Brain.instance._vipManagerModel.GetCurrentLevel());
	}

	void OnDestroy()
	{
		if (_autoSet && Brain.instance != null)
		{
			Brain.instance._vipManagerModel._onVipLevelUp -= OnVipLevelUp;
		}
	}
	
	public void SetVipLevelBadge(int level)
	{
		_vipLevelImage.sprite = VipManagerView.instance.GetBigSpriteForVipLevel(level);
		
		if (_vipLevelText != null)
		{
			_vipLevelText.text = Brain.instance._vipManagerModel.GetNameForVipLevel(level).ToUpper();
		}
	}
}
