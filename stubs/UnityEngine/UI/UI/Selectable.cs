// Stand-in for UnityEngine.UI.Selectable: a plain stand-in, not Unity's code. Selection and navigation; no visual transitions.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition
        {
            None,
            ColorTint
        }

        private static readonly List<Selectable> s_Selectables = new List<Selectable>();

        [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] private Transition m_Transition = Transition.ColorTint;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private SpriteState m_SpriteState;
        [SerializeField] private Graphic m_TargetGraphic;
        [SerializeField] private bool m_Interactable = true;

        public Navigation navigation
        {
            get => m_Navigation;
            set => m_Navigation = value;
        }

        public Transition transition
        {
            get => m_Transition;
            set => m_Transition = value;
        }

        public ColorBlock colors
        {
            get => m_Colors;
            set => m_Colors = value;
        }

        public SpriteState spriteState
        {
            get => m_SpriteState;
            set => m_SpriteState = value;
        }

        public Graphic targetGraphic => m_TargetGraphic;

        public Image image => m_TargetGraphic as Image;

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                m_Interactable = value;
                EventSystem system = EventSystem.current;
                if (!value && system != null && system.currentSelectedGameObject == gameObject)
                {
                    system.SetSelectedGameObject(null);
                }
            }
        }

        protected override void Awake()
        {
            if (m_TargetGraphic == null)
            {
                m_TargetGraphic = GetComponent<Graphic>();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Selectables.Add(this);
        }

        protected override void OnDisable()
        {
            s_Selectables.Remove(this);
            base.OnDisable();
        }

        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
            {
                return false;
            }
            // Every CanvasGroup up to the root counts here, while Unity stops climbing past a
            // group whose ignoreParentGroups is set.
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (!group.interactable)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public virtual void Select()
        {
            EventSystem system = EventSystem.current;
            if (system == null || system.alreadySelecting)
            {
                return;
            }
            system.SetSelectedGameObject(gameObject);
        }

        public Selectable FindSelectable(Vector3 dir)
        {
            Vector2 direction = ((Vector2)dir).normalized;
            Vector2 position = transform.position;
            float maxScore = 0f;
            Selectable best = null;
            foreach (Selectable selectable in s_Selectables)
            {
                if (selectable == this || !selectable.IsInteractable() || selectable.navigation.mode == Navigation.Mode.None)
                {
                    continue;
                }
                // Distances run from centre to centre; Unity measures from the point on this
                // rect's edge that faces the direction, so it can pick a different neighbour for
                // wide or tall rects.
                Vector2 offset = (Vector2)selectable.transform.position - position;
                float dot = Vector2.Dot(direction, offset);
                if (dot <= 0f)
                {
                    continue;
                }
                float score = dot / offset.sqrMagnitude;
                if (score > maxScore)
                {
                    maxScore = score;
                    best = selectable;
                }
            }
            return best;
        }

        private Selectable Find(Selectable explicitTarget, Navigation.Mode axis, Vector2 direction)
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit)
            {
                return explicitTarget;
            }
            return (m_Navigation.mode & axis) != 0 ? FindSelectable(direction) : null;
        }

        /// <summary>
        /// The direction stays in world axes, while Unity first turns it by this object's rotation,
        /// so rotated selectables navigate differently here.
        /// </summary>
        public virtual Selectable FindSelectableOnLeft() => Find(m_Navigation.selectOnLeft, Navigation.Mode.Horizontal, new Vector2(-1f, 0f));

        public virtual Selectable FindSelectableOnRight() => Find(m_Navigation.selectOnRight, Navigation.Mode.Horizontal, new Vector2(1f, 0f));

        public virtual Selectable FindSelectableOnUp() => Find(m_Navigation.selectOnUp, Navigation.Mode.Vertical, new Vector2(0f, 1f));

        public virtual Selectable FindSelectableOnDown() => Find(m_Navigation.selectOnDown, Navigation.Mode.Vertical, new Vector2(0f, -1f));

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable target = eventData.moveDir switch
            {
                MoveDirection.Left => FindSelectableOnLeft(),
                MoveDirection.Right => FindSelectableOnRight(),
                MoveDirection.Up => FindSelectableOnUp(),
                MoveDirection.Down => FindSelectableOnDown(),
                _ => null
            };
            if (target != null && target.IsActive())
            {
                eventData.selectedObject = target.gameObject;
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsInteractable() && m_Navigation.mode != Navigation.Mode.None && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }
    }
}
