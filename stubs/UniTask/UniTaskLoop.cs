// Stand-in for UniTask's player-loop runner (Cysharp.Threading.Tasks): a plain stand-in, not the vendor's code.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    // Pending waits, stepped once per frame on PlayerLoop.Tick; each awaiting method resumes as soon as its own wait completes.
    internal static class UniTaskLoop
    {
        private static readonly List<Func<bool>> waits = new List<Func<bool>>();

        static UniTaskLoop()
        {
            PlayerLoop.Tick += Tick;
        }

        internal static UniTask Wait(Func<bool> isDone)
        {
            var source = new TaskCompletionSource();
            lock (waits)
            {
                waits.Add(() =>
                {
                    try
                    {
                        if (!isDone())
                        {
                            return false;
                        }
                        source.TrySetResult();
                    }
                    catch (Exception e)
                    {
                        source.TrySetException(e);
                    }
                    return true;
                });
            }
            return new UniTask(source.Task);
        }

        private static void Tick()
        {
            List<Func<bool>> pending;
            lock (waits)
            {
                pending = new List<Func<bool>>(waits);
                waits.Clear();
            }
            pending.RemoveAll(step => step());
            lock (waits)
            {
                waits.InsertRange(0, pending);
            }
        }
    }
}
