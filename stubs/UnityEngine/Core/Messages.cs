// Unity's script messages for the stand-in (Awake, Update, Invoke targets...): found by name by reflection,
// private or public, in the class or its bases. A plain stand-in, not Unity's code.
using System;
using System.Collections.Concurrent;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        private static readonly ConcurrentDictionary<(Type, string), MethodInfo> cache = new ConcurrentDictionary<(Type, string), MethodInfo>();

        private static MethodInfo Find(Type type, string name) => cache.GetOrAdd((type, name), key =>
        {
            for (Type t = key.Item1; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(key.Item2, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (m != null)
                {
                    return m;
                }
            }
            return null;
        });

        internal static void Send(Object target, string name, bool required = false)
        {
            MethodInfo method = Find(target.GetType(), name);
            if (method == null)
            {
                if (required)
                {
                    Debug.LogError($"Trying to Invoke method: {target.GetType().Name}.{name} couldn't be called.");
                }
                return;
            }
            MainThreadContext.Install();
            try
            {
                // The return value is dropped, so a Start that returns IEnumerator does not run as
                // a coroutine here, unlike Unity, which starts it as one.
                method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
