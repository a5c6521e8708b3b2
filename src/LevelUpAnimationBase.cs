/*
 * Base class for level-up animations. Its default hooks do nothing except raise the static _shown
 * flag on start and clear it on finalize.
 */
using System.Collections;
using UnityEngine;

public class LevelUpAnimationBase : MonoBehaviour
{
	public static bool _shown;
	public static bool _block;

	public virtual void StartAnimation()
	{
		_shown = true;
	}

	public virtual IEnumerator WaitForShowingResult()
	{
		yield break;
	}

	public virtual void FinalizeAnim()
	{
		_shown = false;
	}

	public virtual void Advance() { }

	public virtual bool AutoDestruct()
	{
		return false;
	}
}
