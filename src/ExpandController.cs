using DG.Tweening;
using UnityEngine;

/// <summary>
/// The effect of a symbol expanding over its reel: it grows from a sliver to full height while it
/// moves to the middle of the expanded symbol. Nothing in this game plays it (the README says why).
/// </summary>
public class ExpandController : MonoBehaviour
{
    public void Animate(float time, float yPos)
    {
        Transform t = transform;
        Vector3 scale = t.localScale;
        t.localScale = new Vector3(scale.x, scale.y * 0.1f, scale.z);
        t.DOScale(scale, time);
        t.DOLocalMoveY(t.localPosition.y + yPos, time);
    }
}
