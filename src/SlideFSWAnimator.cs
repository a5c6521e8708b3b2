/*
 * Slides a panel between a hidden anchored position and anchored zero with DOTween, returning a
 * yield instruction so a coroutine can wait for the slide to finish.
 */
using UnityEngine;
using DG.Tweening;

public class SlideFSWAnimator : FullScreenWindowAnimator 
{
	public RectTransform _mainPanel;
	public Vector2 _hiddenPos;
	public float _showTime = 0.5f, _hideTime = 0.5f;
	public Ease _ease = Ease.Linear;
	public bool _initiallyHidden = true;

	private void Awake()
	{
		if(_initiallyHidden)
		{
			_mainPanel.anchoredPosition = _hiddenPos;
		}
	}

	public override YieldInstruction Show ( object sender, System.Action cb = null )
	{
		// Jumps to the hidden spot first, so the slide in always covers the full distance.
		_mainPanel.anchoredPosition = _hiddenPos;
		return DoAnimate(Vector2.zero, _showTime, cb);
	}

	public override YieldInstruction Hide ( object sender, System.Action cb = null )
	{
		return DoAnimate(_hiddenPos, _hideTime, cb);
	}

	private YieldInstruction DoAnimate(Vector2 position, float time, System.Action cb)
	{
		Tweener t = _mainPanel.DOAnchorPos(position, time).SetEase(_ease).OnComplete(()=>{if(cb != null)cb();});
		return t.WaitForCompletion();
	}
}
