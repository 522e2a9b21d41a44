// Stand-in for UnityEngine.InputSystem.InputActionReference: a plain stand-in, not Unity's code.
namespace UnityEngine.InputSystem
{
    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public void Set(InputAction action) => this.action = action;

        public static InputActionReference Create(InputAction action)
        {
            if (action == null)
            {
                return null;
            }
            InputActionReference reference = CreateInstance<InputActionReference>();
            reference.Set(action);
            return reference;
        }
    }
}
