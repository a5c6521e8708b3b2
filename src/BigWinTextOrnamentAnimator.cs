/*
 * Scales the object in from zero after _delay plus _delayDelta seconds when it wakes, and Hide
 * shrinks it back to zero over 0.4 seconds.
 */
using UnityEngine;
using DG.Tweening;

public class BigWinTextOrnamentAnimator : MonoBehaviour
{
	public float _delayDelta;
	public float _delay = 1;
	public float _animationTime = 0.2f;
	private Transform _t;
	
	void Awake()
	{
		_t = transform;
		
		_t.DOScale(Vector3.zero, _animationTime)
			.SetDelay(_delay + _delayDelta)
			.SetEase(Ease.Linear)
			.From();
	}
	
	public void Hide()
	{
		_t.DOScale(Vector3.zero, 0.4f)
			.SetEase(Ease.Linear)
			.SetDelay(0.1f);
	}
}
