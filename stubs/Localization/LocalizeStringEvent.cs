// Stand-in for UnityEngine.Localization.Components.LocalizeStringEvent: a plain stand-in, not Unity's code.
// While enabled it listens to its LocalizedString and hands each localized value to its update event.
using UnityEngine.Events;

namespace UnityEngine.Localization.Components
{
    public class LocalizeStringEvent : MonoBehaviour
    {
        [SerializeField] private LocalizedString m_StringReference = new LocalizedString();
        [SerializeField] private UnityEvent<string> m_UpdateString = new UnityEvent<string>();
        [System.NonSerialized] private LocalizedString listenedTo;

        public LocalizedString StringReference
        {
            get => m_StringReference;
            set
            {
                var listening = listenedTo != null;
                OnDisable();
                m_StringReference = value;
                if (listening)
                {
                    OnEnable();
                }
            }
        }

        protected virtual void OnEnable()
        {
            listenedTo = m_StringReference;
            listenedTo.StringChanged += UpdateString;
        }

        protected virtual void OnDisable()
        {
            if (listenedTo != null)
            {
                listenedTo.StringChanged -= UpdateString;
                listenedTo = null;
            }
        }

        protected virtual void UpdateString(string value)
        {
            m_UpdateString.Invoke(value);
        }
    }
}
