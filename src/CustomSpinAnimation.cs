/*
 * Shows a prefab, placed at the reel holder's x and y with z set to 0, while the reels spin. It
 * hides the prefab through a coroutine that waits DISABLE_DELAY seconds. The slot machine's
 * spin-start and reels-stopped events drive this; Awake subscribes to them and OnDestroy
 * unsubscribes.
 */
using System.Collections;
using UnityEngine;

public class CustomSpinAnimation : MonoBehaviour
{
	private const float DISABLE_DELAY = 0.7f;

	public Transform _animationPrefab;
	private Transform _animation;

	private SlotMachine _slotMachine;

	private IEnumerator _disableCor;

	private void Awake()
	{
		_slotMachine = SlotMachine.instance;

		if ( _animationPrefab != null )
		{
			Vector3 reelNewPos = new Vector3( _slotMachine._reelsHolder.position.x, _slotMachine._reelsHolder.position.y, 0 );
			_animation = Instantiate( _animationPrefab, reelNewPos, Quaternion.identity ) as Transform;
			_animation.parent = transform;
		}

		// The initial hide also goes through the delayed coroutine, so the prefab stays visible
		// for 0.7 s after Awake.
		DisableAnimation();

		_slotMachine.OnSpinStart += OnSpinStart;
		_slotMachine.OnReelsStopped += OnReelsStopped;
	}

	private void OnDestroy()
	{
		DestroyAnimation();

		_slotMachine.OnSpinStart -= OnSpinStart;
		_slotMachine.OnReelsStopped -= OnReelsStopped;
	}

	private void OnSpinStart()
	{
		// Cancels any pending hide, so a hide started by the previous stop cannot switch the
		// animation off during this spin.
		StopCoroutine( _disableCor );
		EnableAnimation();
	}

	private void OnReelsStopped()
	{
		// Restarts the delay from this stop rather than letting an earlier timer finish first.
		StopCoroutine( _disableCor );
		DisableAnimation();
	}

	private void EnableAnimation()
	{
		if ( _animation != null )
		{
			_animation.gameObject.SetActive( true );
		}
	}

	private void DisableAnimation()
	{
		_disableCor = DisableAnimationCor();
		StartCoroutine( _disableCor );
	}

	private IEnumerator DisableAnimationCor()
	{
		yield return new WaitForSeconds( DISABLE_DELAY );
		if ( _animation != null )
		{
			_animation.gameObject.SetActive( false );
		}
	}

	private void DestroyAnimation()
	{
		if ( _animation != null )
		{
			Destroy( _animation.gameObject );
			_animation = null;
		}
	}
}
