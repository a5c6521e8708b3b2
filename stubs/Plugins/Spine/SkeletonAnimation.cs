// Stand-in for Spine's Unity SkeletonAnimation: a skeleton view that plays its animation on the engine's
// frame loop through its AnimationState, so animations end after their duration and fire their events.
using System;
using Spine;
using UnityEngine;

public class SkeletonAnimation : SkeletonRenderer, ISkeletonAnimation
{
    public string AnimationName = "";
    public bool loop;
    public float timeScale = 1f;
    [NonSerialized] public Spine.AnimationState state;

    public event UpdateBonesDelegate UpdateLocal;
    public event UpdateBonesDelegate UpdateWorld;
    public event UpdateBonesDelegate UpdateComplete;

    public Skeleton Skeleton { get { return skeleton; } }

    void Awake()
    {
        if (state == null)
        {
            Reset();
        }
    }

    /// <summary>
    /// Builds a fresh skeleton and animation state (dropping the old state's handlers) and starts
    /// AnimationName on track 0.
    /// </summary>
    public void Reset()
    {
        SkeletonData data = GetSkeletonData();
        skeleton = new Skeleton(data);
        state = new Spine.AnimationState(data);
        if (!string.IsNullOrEmpty(AnimationName))
        {
            state.SetAnimation(0, AnimationName, loop);
        }
    }

    void Update()
    {
        if (state != null)
        {
            state.Update(Time.deltaTime * timeScale);
        }
    }

    /// <summary>
    /// The pose of the frame is final: tells the bone listeners, local then world then complete.
    /// </summary>
    public void LateUpdate()
    {
        if (skeleton == null)
        {
            return;
        }
        if (UpdateLocal != null)
        {
            UpdateLocal(this);
        }
        if (UpdateWorld != null)
        {
            UpdateWorld(this);
        }
        if (UpdateComplete != null)
        {
            UpdateComplete(this);
        }
    }
}
