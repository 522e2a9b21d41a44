// Stand-in for UnityEngine.Localization.SmartFormat.PersistentVariables.StringVariable: a plain stand-in, not Unity's code.
using System;
using UnityEngine.Localization.SmartFormat.Core.Extensions;

namespace UnityEngine.Localization.SmartFormat.PersistentVariables
{
    [Serializable]
    public class StringVariable : IVariable
    {
        [SerializeField] private string m_Value;

        public string Value
        {
            get => m_Value;
            // Unlike Unity's StringVariable, setting Value raises no ValueChanged event.
            set => m_Value = value;
        }

        public object GetSourceValue(ISelectorInfo selector) => m_Value;
    }
}
