/*
 * Plays a set of particle systems as a hit effect that stops on its own once no Play call has
 * arrived for a cooldown interval; each Play while the effect is running only restarts that
 * interval.
 */
using UnityEngine;

public class CoinHitAnimation : MonoBehaviour
{
	[HideInInspector]
	public Transform _t;

	public ParticleSystem[] _particles;

	private const float _CD_TIMER_DELTA = 0.8f;

	public float _cooldownTimerDelta;

	private float _cdTimer;

	private bool _isPlaying;

	private void Awake()
	{
		this._t = base.transform;
		// An inspector value of zero or less falls back to the 0.8-second default.
		if (this._cooldownTimerDelta <= 0f)
		{
			this._cooldownTimerDelta = 0.8f;
		}
	}

	private void Update()
	{
		if (this._isPlaying && (UnityEngine.Time.time - this._cdTimer) >= this._cooldownTimerDelta)
			this.Stop(false);
	}

	public void Play() {
		if (_isPlaying)
			_cdTimer = UnityEngine.Time.time;
		else {
			foreach (var ps in this._particles)
				ps.Play();

			_cdTimer = UnityEngine.Time.time;
			_isPlaying = true;
		}
	}

	public void Stop(bool immidately = false) {
		_isPlaying = false;
		foreach (var ps in _particles) {
			ps.Stop(true);

			if (immidately)
				ps.Clear();
		}
	}
}
