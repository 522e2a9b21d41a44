// Stand-in for UnityEngine.RuntimeInitializeOnLoadMethodAttribute: a plain stand-in, not Unity's code.
// The host finds the marked static methods and calls them at start.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType)
        {
            this.loadType = loadType;
        }

        public RuntimeInitializeLoadType loadType { get; }
    }
}
