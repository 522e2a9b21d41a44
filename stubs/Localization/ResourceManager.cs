// Stand-in for UnityEngine.ResourceManagement.ResourceManager: a plain stand-in, not Unity's code.
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement
{
    public class ResourceManager
    {
        public AsyncOperationHandle<TObject> CreateCompletedOperation<TObject>(TObject result, string errorMsg)
        {
            return new AsyncOperationHandle<TObject>(result);
        }
    }
}
