/*
 * Hides all child objects at Awake. At Start, if _spineAnim is set, each completion of its
 * animation (and Start itself when _activateOnEnable is true) waits _delayBeforeEnable seconds,
 * then shows the children for _enableDuration seconds, then hides them again.
 */
using UnityEngine;
using System.Collections;
using Spine;

public class ActivateWithSpineAnimation : MonoBehaviour
{
	public SkeletonAnimation	_spineAnim;
	public bool					_activateOnEnable = true;
	public float				_delayBeforeEnable = 1.5f;
	public float				_enableDuration = 1.5f;

	void Awake()
	{
		SetChildrenEnabled( false );
	}

	void Start()
	{
		if( _spineAnim != null )
		{
			_spineAnim.state.Complete += delegate( Spine.AnimationState state, int index, int count )
			{
				// Stopping running coroutines first keeps an earlier cycle from hiding the
				// children partway through the new one.
				StopAllCoroutines();
				StartCoroutine( Activate() );
			};
			
			if( _activateOnEnable )
			{
				StopAllCoroutines();
				StartCoroutine( Activate() );
			}
		}
	}

	private IEnumerator Activate()
	{
		// Hide
		SetChildrenEnabled( false );
		
		// Delay
		if( _delayBeforeEnable > 0 )
		{
			yield return new WaitForSeconds( _delayBeforeEnable );
		}
		
		// Show
		SetChildrenEnabled( true );
		
		// Active Duration
		if( _enableDuration > 0 )
		{
			yield return new WaitForSeconds( _enableDuration );
		}
		
		// Hide
		SetChildrenEnabled( false );
	}

	private void SetChildrenEnabled( bool isActive )
	{
		for( int i=0, iend=transform.childCount; i < iend; ++i )
		{
			(transform.GetChild( i ) as Transform).gameObject.SetActive( isActive );
		}
	}
}
