// Stand-in for UnityEngine.Events (UnityAction, UnityEvent): a plain stand-in, not Unity's code. Only runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<Delegate> m_Calls;

        internal void Add(Delegate call) => (m_Calls ??= new List<Delegate>()).Add(call);

        internal Delegate[] Snapshot() => m_Calls == null ? Array.Empty<Delegate>() : m_Calls.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        /// <summary>
        /// Unlike Unity's UnityEvent, this stub has no RemoveListener or RemoveAllListeners, so a
        /// listener added here stays for the event's lifetime.
        /// </summary>
        public void AddListener(UnityAction call) => Add(call);

        public void Invoke()
        {
            foreach (Delegate call in Snapshot())
            {
                ((UnityAction)call)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in Snapshot())
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }
}
