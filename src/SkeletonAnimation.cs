/*
 * Declares the contract for Spine skeleton animators: bone-update events, a LateUpdate step and
 * the Skeleton.
 */
using UnityEngine;
using Spine;

#region Interface

public interface ISkeletonAnimation {
	event UpdateBonesDelegate UpdateLocal;
	event UpdateBonesDelegate UpdateWorld;
	event UpdateBonesDelegate UpdateComplete;
	void LateUpdate ();

	Skeleton Skeleton { get; }
}

public delegate void UpdateBonesDelegate (SkeletonRenderer skeletonRenderer);

#endregion
