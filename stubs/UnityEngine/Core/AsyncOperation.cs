// Stand-in for UnityEngine.AsyncOperation: a plain stand-in, not Unity's code.
// Completed on the frame loop by its owner (scene loads, web requests); a handler added after the end runs at once.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> handlers;

        public bool isDone { get; private set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone)
                {
                    value(this);
                }
                else
                {
                    handlers += value;
                }
            }
            remove => handlers -= value;
        }

        internal void Complete()
        {
            if (isDone)
            {
                return;
            }
            isDone = true;
            Action<AsyncOperation> list = handlers;
            handlers = null;
            foreach (Action<AsyncOperation> handler in list?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                try
                {
                    handler(this);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
