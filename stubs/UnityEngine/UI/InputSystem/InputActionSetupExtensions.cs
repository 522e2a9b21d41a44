// Stand-in for UnityEngine.InputSystem.InputActionSetupExtensions (building maps, actions and bindings in code): a plain stand-in, not Unity's code.
namespace UnityEngine.InputSystem
{
    public static class InputActionSetupExtensions
    {
        public struct CompositeSyntax
        {
            private readonly InputAction m_Action;

            internal CompositeSyntax(InputAction action)
            {
                m_Action = action;
            }

            public CompositeSyntax With(string name, string binding)
            {
                m_Action.AddBinding(new InputBinding(binding, name, isPartOfComposite: true));
                return this;
            }
        }

        public static InputActionMap AddActionMap(this InputActionAsset asset, string name)
        {
            InputActionMap map = new InputActionMap(name);
            asset.AddActionMap(map);
            return map;
        }

        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default, string binding = null)
        {
            InputAction action = new InputAction(name, type, binding);
            map.AddAction(action);
            return action;
        }

        /// <summary>
        /// Unlike Unity, which returns a BindingSyntax for chaining, this returns nothing.
        /// </summary>
        public static void AddBinding(this InputAction action, string path) => action.AddBinding(new InputBinding(path));

        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite)
        {
            action.AddBinding(new InputBinding(composite));
            return new CompositeSyntax(action);
        }
    }
}
