// Stand-in for UnityEngine.InputSystem.InputActionMap: a plain stand-in, not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public sealed class InputActionMap
    {
        private readonly List<InputAction> m_Actions = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            this.name = name;
        }

        public string name { get; }
        public IReadOnlyList<InputAction> actions => m_Actions;

        internal void AddAction(InputAction action) => m_Actions.Add(action);

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            // Only names are matched, while Unity also accepts an action's ID.
            InputAction action = m_Actions.Find(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
            if (action == null && throwIfNotFound)
            {
                throw new ArgumentException($"No action '{actionNameOrId}' in map '{name}'", nameof(actionNameOrId));
            }
            return action;
        }

        public void Enable() => m_Actions.ForEach(a => a.Enable());
    }
}
