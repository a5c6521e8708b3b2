/*
 * Shows a two-state button by fading its on and off visuals in opposite directions with HOTween
 * over a quarter second. ButtonPressed flips the state, updates the visuals and raises
 * _onPressEvent with the new value. UpdateState alone changes the visuals without raising the
 * event.
 */
using Holoville.HOTween;
using System;
using UnityEngine;

public class ToggleButton : MonoBehaviour 
{
	public tk2dSprite _onState, _offState;
    public tk2dSlicedSprite _onStateSliced, _offStateSliced;
	public bool _state;
	public event Action<bool> _onPressEvent;
    public TextBoxProxy _onStateText;
    public TextBoxProxy _offStateText;

    float _animationTime = 0.25f;

	public void UpdateState(bool state)
	{
		_state = state;

		// visibility
		Color _enabled = new Color(1,1,1,0);
		Color _disabled = new Color(1,1,1,1);

		if (_state == true)
        {
			_enabled.a = 1;
			_disabled.a = 0;
		}
        AnimateColor(_offState, _disabled, _animationTime);
        AnimateColor(_offStateSliced, _disabled, _animationTime);
        AnimateColor(_offStateText, _disabled, _animationTime);
        AnimateColor(_onState, _enabled, _animationTime);
        AnimateColor(_onStateSliced, _enabled, _animationTime);
        AnimateColor(_onStateText, _enabled, _animationTime);
	}
	 
	void ButtonPressed()
	{
		_state = !_state;
		UpdateState(_state);
		// Notifies subscribers, if any.
		if (_onPressEvent != null) _onPressEvent(_state);
	}

    void AnimateColor(UnityEngine.Object target, Color clr, float time)
    {
        // Null targets are skipped, so any of the six visuals can be left unassigned.
        if (target != null)
        {
            // Tweens the target's property named "color" linearly over the given time.
            HOTween.To(target, time, new TweenParms().Prop("color", clr).Ease(EaseType.Linear));
        }
    }
}
