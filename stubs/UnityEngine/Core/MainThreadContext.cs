// Unity's main-thread SynchronizationContext, for the stand-in frame loop: a plain stand-in, not Unity's code.
// Post from any thread queues; each Drain runs only what was queued before it began; Send runs inline on the main thread.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace UnityEngine
{
    internal sealed class MainThreadContext : SynchronizationContext
    {
        internal static readonly MainThreadContext Instance = new MainThreadContext();
        private readonly Queue<(SendOrPostCallback callback, object state)> queue = new Queue<(SendOrPostCallback, object)>();
        private int threadId = -1;

        internal static void Install()
        {
            Instance.threadId = Environment.CurrentManagedThreadId;
            if (Current != Instance)
            {
                SetSynchronizationContext(Instance);
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue)
            {
                queue.Enqueue((d, state));
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == threadId)
            {
                d(state);
                return;
            }
            using ManualResetEventSlim done = new ManualResetEventSlim();
            Exception error = null;
            Post(_ =>
            {
                try
                {
                    d(state);
                }
                catch (Exception e)
                {
                    error = e;
                }
                done.Set();
            }, null);
            done.Wait();
            if (error != null)
            {
                ExceptionDispatchInfo.Throw(error);
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        internal void Drain()
        {
            int count;
            lock (queue)
            {
                count = queue.Count;
            }
            for (; count > 0; count--)
            {
                (SendOrPostCallback callback, object state) item;
                lock (queue)
                {
                    item = queue.Dequeue();
                }
                try
                {
                    item.callback(item.state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
