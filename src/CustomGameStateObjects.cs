/*
 * Registers itself in CustomUILayout's static list while alive and starts in the Lobby state.
 * SetState activates only the entries tagged with the given state and deactivates the rest.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class CustomGameStateObjects : MonoBehaviour
{
    public ObjectEntry[] _objects;

    private void Awake()
    {
        CustomUILayout._customGameStateObjects.Add(this);
        SetState(TargetState.Lobby);
    }

    private void OnDestroy()
    {
        CustomUILayout._customGameStateObjects.Remove(this);
    }

    public void SetState(TargetState state)
    {
        for(int i = 0, size = _objects.Length; i < size; i++)
        {
            ObjectEntry e = _objects[i];

            // Entries with no object are skipped; several entries may share a state, so any number
            // can be active at once.
            if(e._gameObject != null)
            {
                if(e._state == state)
                {
                    e._gameObject.SetActive(true);
                }
                else
                {
                    e._gameObject.SetActive(false);
                }
            }
        }
    }

    [Serializable]
    public class ObjectEntry
    {
        public TargetState _state;
        public GameObject _gameObject;
    }

    public enum TargetState
    {
        Lobby,
        SlotMachine
    }
}
