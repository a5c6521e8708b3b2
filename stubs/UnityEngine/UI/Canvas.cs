// Stand-in for Unity's Canvas, CanvasGroup and RenderMode (UnityEngine) and CanvasScaler and GraphicRaycaster
// (UnityEngine.UI): they hold the sorting, camera, alpha and raycast settings that the code sets; nothing is drawn.
using System;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] RenderMode _renderMode;
        [SerializeField] Camera _worldCamera;
        [SerializeField] string _sortingLayerName = "Default";
        [SerializeField] int _sortingOrder;
        [SerializeField] bool _overrideSorting;

        public RenderMode renderMode { get { return _renderMode; } set { _renderMode = value; } }
        public Camera worldCamera { get { return _worldCamera; } set { _worldCamera = value; } }
        public string sortingLayerName { get { return _sortingLayerName; } set { _sortingLayerName = value; } }
        public int sortingOrder { get { return _sortingOrder; } set { _sortingOrder = value; } }
        public bool overrideSorting { get { return _overrideSorting; } set { _overrideSorting = value; } }

        /// <summary>Brings every layout up to date now: the active layout groups place their children.</summary>
        public static void ForceUpdateCanvases() { UI.LayoutGroup.LayoutAll(); }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] float _alpha = 1f;
        [SerializeField] bool _interactable = true;
        [SerializeField] bool _blocksRaycasts = true;

        public float alpha { get { return _alpha; } set { _alpha = Mathf.Clamp01(value); } }
        public bool interactable { get { return _interactable; } set { _interactable = value; } }
        public bool blocksRaycasts { get { return _blocksRaycasts; } set { _blocksRaycasts = value; } }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : EventSystems.UIBehaviour
    {
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : EventSystems.UIBehaviour
    {
    }
}
