// Stand-in for UnityEngine.EventSystems.EventTrigger and EventTriggerType: a plain stand-in, not Unity's code.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerExit = 1,
        PointerClick = 4,
        Scroll = 7,
        Select = 9,
        Deselect = 10,
        Move = 11,
        Submit = 15,
        Cancel = 16
    }

    /// <summary>
    /// Only these seven handler interfaces are implemented, so entries for PointerEnter or
    /// PointerExit never fire here, unlike Unity's EventTrigger.
    /// </summary>
    public class EventTrigger : MonoBehaviour, IPointerClickHandler, IScrollHandler, ISelectHandler, IDeselectHandler, IMoveHandler,
        ISubmitHandler, ICancelHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField] private List<Entry> m_Delegates;

        public List<Entry> triggers => m_Delegates ??= new List<Entry>();

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in triggers.ToArray())
            {
                if (entry.eventID == id)
                {
                    entry.callback?.Invoke(eventData);
                }
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
        public virtual void OnScroll(PointerEventData eventData) => Execute(EventTriggerType.Scroll, eventData);
        public virtual void OnSelect(BaseEventData eventData) => Execute(EventTriggerType.Select, eventData);
        public virtual void OnDeselect(BaseEventData eventData) => Execute(EventTriggerType.Deselect, eventData);
        public virtual void OnMove(AxisEventData eventData) => Execute(EventTriggerType.Move, eventData);
        public virtual void OnSubmit(BaseEventData eventData) => Execute(EventTriggerType.Submit, eventData);
        public virtual void OnCancel(BaseEventData eventData) => Execute(EventTriggerType.Cancel, eventData);
    }
}
