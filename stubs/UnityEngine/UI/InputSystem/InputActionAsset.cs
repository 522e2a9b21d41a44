// Stand-in for UnityEngine.InputSystem.InputActionAsset: a plain stand-in, not Unity's code. Maps are added in code.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset : ScriptableObject
    {
        private readonly List<InputActionMap> m_ActionMaps = new List<InputActionMap>();

        public IReadOnlyList<InputActionMap> actionMaps => m_ActionMaps;

        internal void AddActionMap(InputActionMap map) => m_ActionMaps.Add(map);

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            // Only names are matched, unlike Unity, which also accepts a map's ID.
            InputActionMap map = m_ActionMaps.Find(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (map == null && throwIfNotFound)
            {
                throw new ArgumentException($"No action map '{nameOrId}' in '{name}'", nameof(nameOrId));
            }
            return map;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            int slash = actionNameOrId.IndexOf('/');
            InputAction action = null;
            if (slash >= 0)
            {
                action = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            }
            else
            {
                foreach (InputActionMap map in m_ActionMaps)
                {
                    action ??= map.FindAction(actionNameOrId);
                }
            }
            if (action == null && throwIfNotFound)
            {
                throw new ArgumentException($"No action '{actionNameOrId}' in '{name}'", nameof(actionNameOrId));
            }
            return action;
        }

        public void Enable() => m_ActionMaps.ForEach(m => m.Enable());
    }
}
