// Stand-in for UnityEngine.EventSystems.EventSystem: a plain stand-in, not Unity's code. Selection and the input module's turn; no raycasting.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Update here only calls Process on the first active BaseInputModule, while Unity ticks every
    /// module, asks each whether it should activate and calls ActivateModule and DeactivateModule
    /// when it switches; sendNavigationEvents cannot be set here.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();

        [SerializeField] private GameObject m_FirstSelected;
        [SerializeField] private bool m_sendNavigationEvents = true;

        private GameObject m_CurrentSelected;

        public static EventSystem current => m_EventSystems.Count > 0 ? m_EventSystems[0] : null;

        public bool sendNavigationEvents => m_sendNavigationEvents;

        public GameObject firstSelectedGameObject
        {
            get => m_FirstSelected;
            set => m_FirstSelected = value;
        }

        public GameObject currentSelectedGameObject => m_CurrentSelected;

        public bool alreadySelecting { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            if (selected == m_CurrentSelected)
            {
                return;
            }
            alreadySelecting = true;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            alreadySelecting = false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            m_EventSystems.Remove(this);
            base.OnDisable();
        }

        protected virtual void Update()
        {
            if (current != this)
            {
                return;
            }
            foreach (BaseInputModule module in GetComponents<BaseInputModule>())
            {
                if (module.IsActive())
                {
                    module.Process();
                    break;
                }
            }
        }
    }
}
