// Stand-in for UnityEngine.Coroutine: a plain stand-in, not Unity's code.
// A stack of iterators stepped by the frame loop; yield null waits a frame, WaitForSeconds scaled time,
// WaitForSecondsRealtime unscaled time, an AsyncOperation its end, a Coroutine its end; an IEnumerator runs nested.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        private static readonly List<Coroutine> running = new List<Coroutine>();
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private int frame;
        private double scaledAt;
        private double unscaledAt;
        private AsyncOperation operation;
        private Coroutine other;
        private bool done;

        private Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            stack.Push(routine);
        }

        internal MonoBehaviour Owner { get; }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(owner, routine);
            running.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        internal void Stop() => done = true;

        internal static void StopAll(MonoBehaviour owner) => running.ForEach(c => c.done |= c.Owner == owner);

        internal static void RunAll()
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (!c.done && c.Ready)
                {
                    c.Step();
                }
            }
            running.RemoveAll(c => c.done);
        }

        private bool Ready => Time.frameCount >= frame && Time.ScaledNow >= scaledAt && Time.UnscaledNow >= unscaledAt
            && (operation == null || operation.isDone) && (other == null || other.done);

        private void Step()
        {
            while (!done && stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    break;
                }
                if (!moved)
                {
                    stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                // Any other yielded value, such as WaitForEndOfFrame or WaitForFixedUpdate, only
                // waits until the next frame here, while Unity resumes those at the end of this
                // frame or at the next physics step.
                frame = Time.frameCount + 1;
                scaledAt = current is WaitForSeconds w ? Time.ScaledNow + w.Seconds : 0;
                unscaledAt = current is WaitForSecondsRealtime r ? Time.UnscaledNow + r.Seconds : 0;
                operation = current as AsyncOperation;
                other = current as Coroutine;
                return;
            }
            done = true;
        }
    }
}
