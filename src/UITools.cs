using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Moves of texts on and off the screen, and the draw order of everything under an object.
/// </summary>
public static class UITools
{
    private const float TEXT_MOVE_TIME = 1f;

    /// <summary>
    /// World positions just past the left and right edges of the screen; texts leave by the left and
    /// come in from the right.
    /// </summary>
    public static Vector3 _offScreenTextPosLeft = new Vector3(-2000f, 0f, 0f);
    private static Vector3 _offScreenTextPosRight = new Vector3(2000f, 0f, 0f);

    public static Tween TweenTextOutLeft(Transform text, float duration = TEXT_MOVE_TIME, float delay = 0f, Action onComplete = null)
    {
        Vector3 target = new Vector3(_offScreenTextPosLeft.x, text.position.y, text.position.z);
        return text.DOMove(target, duration).SetDelay(delay).SetEase(Ease.InCubic).OnComplete(() =>
        {
            if (onComplete != null)
            {
                onComplete();
            }
        });
    }

    /// <summary>
    /// The text comes from off the screen on the right to where it stands now.
    /// </summary>
    public static Tween TweenTextInFromRight(Transform text)
    {
        Vector3 from = new Vector3(_offScreenTextPosRight.x, text.position.y, text.position.z);
        return text.DOMove(from, TEXT_MOVE_TIME).From().SetEase(Ease.OutCubic);
    }

    public static void SetOrderInLayer(int order, GameObject go)
    {
        Renderer[] renderers = go.GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].sortingOrder = order;
        }
    }

    public static void SetSortingLayer(string sortingLayerName, GameObject go)
    {
        Renderer[] renderers = go.GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].sortingLayerName = sortingLayerName;
        }
    }
}
