using UnityEngine;

/// <summary>
/// Configures how each reel moves in a timed reel sequence
/// </summary>
public class ReelSpinMovementConfiguration : MonoBehaviour {
	public ReelSpinMovement _movement;
	public float _symbolsPerSecond;
	public AnimationCurve _movementCurve;
	public float _additionalParameter;
	float _realSpeed;
	[HideInInspector]public float _timePerCycle;

	public void UpdateRumbleValues() {
		// Zero symbols per second gives an infinite cycle time, so the speed must be positive
		// before this runs.
		_timePerCycle = 1f / _symbolsPerSecond;
	}

	public void ResetSpeed() {
		_realSpeed = _symbolsPerSecond;
	}

	public void ModifySpeed(float modifier) {
		// Scales the current speed, so repeated calls compound until ResetSpeed restores the base
		// value.
		_realSpeed *= modifier;
	}

	public float GetSpeed() {
		return _realSpeed;
	}
}
