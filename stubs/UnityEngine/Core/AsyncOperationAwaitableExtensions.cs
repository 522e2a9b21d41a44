// Stand-in for Unity 6's awaiter of AsyncOperation (`await SceneManager.LoadSceneAsync(..)`): a plain stand-in,
// not Unity's code. The continuation runs on the frame loop when the operation completes.
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class AsyncOperationAwaitableExtensions
    {
        public static Awaiter GetAwaiter(this AsyncOperation op) => new Awaiter(op);

        public readonly struct Awaiter : INotifyCompletion
        {
            private readonly AsyncOperation operation;

            public Awaiter(AsyncOperation operation)
            {
                this.operation = operation;
            }

            public bool IsCompleted => operation.isDone;

            public void OnCompleted(Action continuation) => operation.completed += _ => continuation();

            public void GetResult()
            {
            }
        }
    }
}
