// Stand-in for UnityEngine.ScriptableObject: a plain stand-in, not Unity's code.
// CreateInstance fills null serialized collections and [Serializable] classes (as Unity's serializer does), then runs
// Awake and OnEnable; Destroy runs OnDisable and OnDestroy.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject instance = (ScriptableObject)UnitySerialization.New(type);
            UnitySerialization.FillNulls(instance, 0);
            instance.Wake();
            return instance;
        }

        internal void Wake()
        {
            Messages.Send(this, "Awake");
            Messages.Send(this, "OnEnable");
        }

        internal override void DestroyObject()
        {
            Messages.Send(this, "OnDisable");
            Messages.Send(this, "OnDestroy");
            base.DestroyObject();
        }
    }
}
