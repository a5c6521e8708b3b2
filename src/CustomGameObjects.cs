/*
 * Enables or disables each listed object once in Awake. An object stays active when either of its
 * flags matches the current game setting, and is switched off otherwise.
 */
using System;
using UnityEngine;

public class CustomGameObjects : MonoBehaviour
{
    public ObjectEntry[] _objects;

    private void Awake()
    {
        foreach(ObjectEntry obj in _objects)
        {
            bool active = false;
            if(obj.slotVacation && GameSettings.instance._isSlotsVacation)
            {
                active = true;
                obj.t.gameObject.SetActive(true);
            }

            if(obj.bbc && GameSettings.instance._isBbc)
            {
                active = true;
                obj.t.gameObject.SetActive(true);
            }

            // An entry with both flags false, or whose flags match neither setting, ends up
            // inactive.
            if(!active)
            {
                obj.t.gameObject.SetActive(false);
            }
        }
    }

    [Serializable]
    public class ObjectEntry
    {
        public Transform t;
        public bool slotVacation = true;
        public bool bbc = true;
    }
}
