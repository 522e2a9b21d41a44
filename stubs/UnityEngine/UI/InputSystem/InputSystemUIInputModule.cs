// Stand-in for UnityEngine.InputSystem.UI.InputSystemUIInputModule: a plain stand-in, not Unity's code.
// Navigation only: move, submit and cancel actions sent to the selected object; no pointer raycasts. It selects nothing
// itself: the game's InputManager selects firstSelectedGameObject when the keyboard is first used.
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
        private InputActionReference m_MoveAction;
        private InputActionReference m_SubmitAction;
        private InputActionReference m_CancelAction;

        public InputActionAsset actionsAsset { get; set; }

        public InputActionReference move { get => m_MoveAction; set => m_MoveAction = EnableAction(value); }
        public InputActionReference submit { get => m_SubmitAction; set => m_SubmitAction = EnableAction(value); }
        public InputActionReference cancel { get => m_CancelAction; set => m_CancelAction = EnableAction(value); }

        private InputActionReference EnableAction(InputActionReference reference)
        {
            if (isActiveAndEnabled)
            {
                reference?.action?.Enable();
            }
            return reference;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EnableAction(m_MoveAction);
            EnableAction(m_SubmitAction);
            EnableAction(m_CancelAction);
        }

        public override void Process()
        {
            GameObject selected = eventSystem.currentSelectedGameObject;
            if (!eventSystem.sendNavigationEvents || selected == null)
            {
                return;
            }
            InputAction moveAction = m_MoveAction?.action;
            // A move is sent only on the frame the action is pressed, with no repeat while it is
            // held, unlike Unity's module, which repeats moves after a delay.
            if (moveAction != null && moveAction.WasPressedThisFrame())
            {
                Vector2 vector = moveAction.ReadValue<Vector2>();
                AxisEventData axisData = new AxisEventData(eventSystem) { moveDir = DetermineMoveDirection(vector.x, vector.y) };
                if (axisData.moveDir != MoveDirection.None)
                {
                    ExecuteEvents.Execute(selected, axisData, ExecuteEvents.moveHandler);
                }
            }
            BaseEventData data = GetBaseEventData();
            if (m_CancelAction?.action != null && m_CancelAction.action.WasPressedThisFrame())
            {
                ExecuteEvents.Execute(selected, data, ExecuteEvents.cancelHandler);
            }
            if (m_SubmitAction?.action != null && m_SubmitAction.action.WasPressedThisFrame())
            {
                ExecuteEvents.Execute(selected, data, ExecuteEvents.submitHandler);
            }
        }
    }
}
