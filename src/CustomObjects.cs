/*
 * Spawns extra prefabs when the slot machine UI loads. Each entry is filtered by the screen's
 * aspect ratio, parented to a chosen root, placed at that root's local origin, and tracked.
 * OnDestroy unsubscribes and destroys every tracked instance that still exists.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomObjects : MonoBehaviour
{
    [System.Serializable]
    public class ObjectEntry {
        public Transform prefab;
        public TargetParent parent;
        public bool phone = true;
        public bool tablet = true;
    }
    
    public enum TargetParent {
        Default,
        ReelsHolder,
        UiFront,
        UiBack,
    }

    public ObjectEntry[] _objects;

    private List<Transform> _instances = new List<Transform>();

    private void Awake()
    {
        SlotMachine.instance.AddOnUiLoadCallback(SlotMachineOnOnLoadUi);
    }
    
    private void SlotMachineOnOnLoadUi(UiManagerSlotMachine uiManagerSlotMachine)
    {
        foreach (var entry in _objects)
        {
            if (entry.prefab != null)
            {
                // An aspect ratio of 1.6 or more counts as phone and below as tablet. Example:
                // 16:9 (about 1.78) needs phone set, and 4:3 (about 1.33) needs tablet set.
                if ((Brain._aspectRatio >= 1.6f && !entry.phone) || (Brain._aspectRatio < 1.6f && !entry.tablet))
                {
                  continue;
                }

                Transform clone = Instantiate(entry.prefab);
                Transform parentTransform = null;

                switch (entry.parent)
                {
                    case TargetParent.Default:
                        parentTransform = this.transform;
                        break;
                    case TargetParent.ReelsHolder:
                        parentTransform = SlotMachine.instance._reelsHolder;
                        break;
                    case TargetParent.UiFront:
                        // UiFront falls back to the main UI root when no front root is set.
                        if (uiManagerSlotMachine._uiFrontRoot != null) parentTransform = uiManagerSlotMachine._uiFrontRoot.transform;
                        if (parentTransform == null) parentTransform = uiManagerSlotMachine._uiRoot.transform;
                        break;
                    case TargetParent.UiBack:
						parentTransform = uiManagerSlotMachine._uiBehindRoot.transform;
                        break;
                }
                // Setting parent keeps the world position, so local position is zeroed afterwards
                // to sit the clone on its parent's origin.
                clone.parent = parentTransform;

                clone.localPosition = Vector3.zero;
                _instances.Add(clone);
            }
        }
    }

    private void OnDestroy()
    {
        SlotMachine.instance.OnLoadUi -= SlotMachineOnOnLoadUi;
        foreach (var oldObject in _instances)
        {
            // Instances already destroyed elsewhere compare equal to null in Unity and are
            // skipped.
            if (oldObject != null)
            {
                Destroy(oldObject.gameObject);
            }
        }
        _instances.Clear();
    }
}
