// Stand-in for UnityEngine.Localization.SmartFormat.PersistentVariables.IVariable: a plain stand-in, not Unity's code.
using UnityEngine.Localization.SmartFormat.Core.Extensions;

namespace UnityEngine.Localization.SmartFormat.PersistentVariables
{
    public interface IVariable
    {
        object GetSourceValue(ISelectorInfo selector);
    }
}
