// Stand-in for UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<TObject>: a plain stand-in, not Unity's code.
// Every operation here is complete when it is handed out; `yield return handle` ends at once.
using System.Collections;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        internal AsyncOperationHandle(TObject result)
        {
            Result = result;
        }

        public TObject Result { get; }
        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => false;
        void IEnumerator.Reset() { }
    }
}
