using UnityEngine;

/// <summary>
/// A window's own way in and out: a FullScreenWindow with one of these on its object plays it
/// instead of its transition types. The returned instruction lasts as long as the animation.
/// </summary>
public abstract class FullScreenWindowAnimator : MonoBehaviour
{
    public abstract YieldInstruction Show(object sender, System.Action cb = null);

    public abstract YieldInstruction Hide(object sender, System.Action cb = null);
}
