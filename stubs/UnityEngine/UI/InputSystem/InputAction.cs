// Stand-in for UnityEngine.InputSystem.InputAction, InputBinding and InputActionType: a plain stand-in, not Unity's code.
// Bindings "<Keyboard>/key" and "<Mouse>/leftButton|rightButton" read the legacy Input's host-fed keys;
// "<Mouse>/position" and "<Mouse>/scroll" read its mouse values; any other device (Gamepad...) is never actuated.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public struct InputBinding
    {
        public InputBinding(string path, string name = null, bool isPartOfComposite = false)
        {
            this.path = path;
            this.name = name;
            this.isPartOfComposite = isPartOfComposite;
            key = ToKeyCode(path);
        }

        public string path { get; }
        public string name { get; }
        public bool isPartOfComposite { get; }
        internal KeyCode key { get; }

        private static KeyCode ToKeyCode(string path)
        {
            int slash = path == null ? -1 : path.IndexOf('/');
            if (slash < 0)
            {
                return KeyCode.None;
            }
            string device = path.Substring(0, slash).Trim('<', '>');
            string control = path.Substring(slash + 1);
            if (device.Equals("Mouse", StringComparison.OrdinalIgnoreCase))
            {
                return control.ToLowerInvariant() switch
                {
                    "leftbutton" => KeyCode.Mouse0,
                    "rightbutton" => KeyCode.Mouse1,
                    _ => KeyCode.None
                };
            }
            if (!device.Equals("Keyboard", StringComparison.OrdinalIgnoreCase))
            {
                return KeyCode.None;
            }
            if (control.Equals("enter", StringComparison.OrdinalIgnoreCase))
            {
                return KeyCode.Return;
            }
            // A control that starts with a digit gives None, so "<Keyboard>/1" never actuates
            // here, though Unity reads it as the 1 key of the top row.
            return control.Length > 0 && !char.IsDigit(control[0]) && Enum.TryParse(control, true, out KeyCode key) ? key : KeyCode.None;
        }
    }

    public sealed class InputAction
    {
        private readonly List<InputBinding> m_Bindings = new List<InputBinding>();

        public InputAction(string name = null, InputActionType type = default, string binding = null)
        {
            this.name = name;
            this.type = type;
            if (binding != null)
            {
                m_Bindings.Add(new InputBinding(binding));
            }
        }

        public string name { get; }
        public InputActionType type { get; }
        public bool enabled { get; private set; }

        internal void AddBinding(InputBinding binding) => m_Bindings.Add(binding);

        public void Enable() => enabled = true;

        public void Disable() => enabled = false;

        private bool AnyKey(Func<KeyCode, bool> test)
        {
            if (!enabled)
            {
                return false;
            }
            foreach (InputBinding binding in m_Bindings)
            {
                if (binding.key != KeyCode.None && test(binding.key))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The legacy Input stub drops keys at the end of each frame, so this is true only on the
        /// frame a key is fed, unlike Unity, where it stays true while the control is held.
        /// </summary>
        public bool IsPressed() => AnyKey(Input.GetKey);

        public bool WasPressedThisFrame() => AnyKey(Input.GetKeyDown);

        /// <summary>
        /// This is the same as WasPressedThisFrame here, while in Unity "performed" depends on the
        /// action's type and interactions.
        /// </summary>
        public bool WasPerformedThisFrame() => WasPressedThisFrame();

        /// <summary>
        /// Only Vector2 can be read; any other type throws, unlike Unity, which also reads values
        /// such as a float from a button.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (typeof(TValue) == typeof(Vector2))
            {
                return (TValue)(object)ReadVector2();
            }
            throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from action '{name}'");
        }

        private Vector2 ReadVector2()
        {
            Vector2 parts = Vector2.zero;
            Vector2 values = Vector2.zero;
            if (!enabled)
            {
                return values;
            }
            foreach (InputBinding binding in m_Bindings)
            {
                string path = binding.path ?? "";
                if (binding.isPartOfComposite && Input.GetKey(binding.key))
                {
                    parts += binding.name?.ToLowerInvariant() switch
                    {
                        "up" => new Vector2(0f, 1f),
                        "down" => new Vector2(0f, -1f),
                        "left" => new Vector2(-1f, 0f),
                        "right" => new Vector2(1f, 0f),
                        _ => Vector2.zero
                    };
                }
                else if (path.Equals("<Mouse>/position", StringComparison.OrdinalIgnoreCase))
                {
                    values += (Vector2)Input.mousePosition;
                }
                else if (path.Equals("<Mouse>/scroll", StringComparison.OrdinalIgnoreCase))
                {
                    values += Input.mouseScrollDelta;
                }
            }
            return values + (parts.sqrMagnitude > 1f ? parts.normalized : parts);
        }
    }
}
