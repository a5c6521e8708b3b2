/*
 * Plays a UI flourish in one of two modes: swapping a static object for an animated one, or
 * punch-scaling a transform with an optional effect object. Play starts it, and Stop reverses the
 * swap and hides the effect. With _autoStop set, Update calls Stop once more than _duration
 * seconds have passed since Play.
 */
using UnityEngine;
using DG.Tweening;

public class CustomUIAnimation : MonoBehaviour 
{
	public GameObject _static;
	public GameObject _animated;
	public float _duration = 1.0f; 
	public bool _autoStop;
	public bool _rewindOnPlay;
	
	public bool _useScaleTween;
	public Transform _transformToScale;
	public float _additionalScale;
	public int _scaleLoops;
	
	public GameObject _vfx;

	private float _timePlaying;
	private bool _animating;
	
	void Awake()
	{
		// In swap mode the static object is shown at start and the animated one hidden; scale mode
		// leaves both as they are.
		if(!_useScaleTween)
		{
			if(_static != null)
			{
				_static.SetActive(true);
			}
			
			if(_animated != null)
			{
				_animated.SetActive(false);
			}
		}
	}
	
	void Update()
	{
		if(_autoStop && _animating)
		{
			_timePlaying += Time.deltaTime;
			if(_timePlaying > _duration)
			{
				Stop();
			}
		}
	}
	
	public void Play()
	{
		// Resetting the timer makes a repeated Play restart the auto-stop countdown.
		_animating = true;
		_timePlaying = 0;
		
		if(!_useScaleTween)
		{
			if(_static != null)
			{
				_static.SetActive(false);
			}
			
			if(_animated != null)
			{
				_animated.SetActive(true);
			}

			if (_rewindOnPlay)
			{
				FCUtils.RewindParticleSystems(_animated);
				FCUtils.RewindSkeletonAnimations(_animated);
			}
		}
		else
		{
			if (_vfx != null)
			{
				_vfx.SetActive(true);
			}
			
			var t = _transformToScale;
			if (t == null)
			{
				t = transform;
			}
			
			// Each loop lasts _duration divided by _scaleLoops, so all loops together fill
			// _duration. Example: a duration of 1 with 4 loops gives four 0.25-second punches.
			t.DOPunchScale(new Vector3(_additionalScale, _additionalScale, _additionalScale), _duration / _scaleLoops, 0, 0f).SetLoops(_scaleLoops);
		}
	}
	
	public void Stop()
	{
		_animating = false;

		if(!_useScaleTween)
		{
			if(_static != null)
			{
				_static.SetActive(true);
			}
			
			if(_animated != null)
			{
				_animated.SetActive(false);
			}
		}

	// The effect object is hidden in both modes, though only scale mode turns it on.
	if (_vfx != null)
		{
			_vfx.SetActive(false);
		}
	}
}
