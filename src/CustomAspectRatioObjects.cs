/*
 * On Awake, switches off each listed object whose target aspect does not match Brain._widescreen.
 * It never switches an object on.
 */
using UnityEngine;

public class CustomAspectRatioObjects : MonoBehaviour
{
    public enum TargetAspect
    {
        WidescreenOnly,
        NormalOnly,
    }

    [System.Serializable]
    public class ObjectEntry
    {
        public TargetAspect _aspect;
        public GameObject   _gameObject;
    }

    public ObjectEntry[] _objects;

    void Awake()
    {
        foreach (var objectEntry in _objects)
        {
            // Objects whose aspect matches are left in whatever state they already have.
            if (Brain._widescreen && objectEntry._aspect == TargetAspect.NormalOnly)
            {
                objectEntry._gameObject.SetActive(false);
            }
            if (!Brain._widescreen && objectEntry._aspect == TargetAspect.WidescreenOnly)
            {
                objectEntry._gameObject.SetActive(false);
            }
        }
    }
}
