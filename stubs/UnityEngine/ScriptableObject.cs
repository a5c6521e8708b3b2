// Stand-in for Unity's UnityEngine.ScriptableObject: a data object outside the scene; CreateInstance runs its
// Awake/OnEnable. The Resources loader makes one with Construct, fills its fields, then calls SendAwake.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = Construct(type);
            so.SendAwake();
            return so;
        }

        /// <summary>A new instance with no message run yet.</summary>
        internal static ScriptableObject Construct(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }

        internal void SendAwake()
        {
            Messages.Send(this, "Awake");
            Messages.Send(this, "OnEnable");
        }

        internal void SendDestroyMessages()
        {
            Messages.Send(this, "OnDisable");
            Messages.Send(this, "OnDestroy");
        }
    }
}
