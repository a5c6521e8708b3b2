/*
 * Caches its transform on wake so Hide can shrink the title to zero after a short delay.
 */
using UnityEngine;
using DG.Tweening;

public class BigWinTextTitle : MonoBehaviour 
{
	private Transform _t;
	
	void Awake()
	{
		_t = transform;
	}
	
	public void Hide()
	{
		_t.DOScale(Vector3.zero, 0.4f)
			.SetEase(Ease.Linear)
			.SetDelay(0.1f);
	}
}
