// Stand-in for UnityEngine.EventSystems event data (BaseEventData, PointerEventData, AxisEventData): a plain stand-in, not Unity's code.
namespace UnityEngine.EventSystems
{
    public enum MoveDirection
    {
        Left,
        Up,
        Right,
        Down,
        None
    }

    public class BaseEventData
    {
        private readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }

        public GameObject selectedObject
        {
            get => m_EventSystem?.currentSelectedGameObject;
            set => m_EventSystem?.SetSelectedGameObject(value, this);
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        /// <summary>
        /// button and scrollDelta have no setter here, so they stay Left and zero; in Unity both
        /// can be set.
        /// </summary>
        public InputButton button { get; }

        public Vector2 scrollDelta { get; }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public MoveDirection moveDir { get; set; }
    }
}
