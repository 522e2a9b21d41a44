// Stand-in for Cysharp's UniTask (Cysharp.Threading.Tasks): a plain stand-in over Task, not the vendor's code.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks.CompilerServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        private readonly Task task;

        internal UniTask(Task task)
        {
            this.task = task;
        }

        public TaskAwaiter GetAwaiter()
        {
            return (task ?? Task.CompletedTask).GetAwaiter();
        }

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            return WaitForSeconds(millisecondsDelay / 1000f, ignoreTimeScale, delayTiming, cancellationToken);
        }

        public static UniTask WaitForSeconds(float duration, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            int frame = Time.frameCount;
            float elapsed = 0f;
            return UniTaskLoop.Wait(() =>
            {
                if (Time.frameCount == frame)
                {
                    return false;
                }
                elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                return elapsed >= duration - 1e-5f;
            }, cancellationToken);
        }

        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            int end = Time.frameCount + delayFrameCount;
            return UniTaskLoop.Wait(() => Time.frameCount >= end, cancellationToken);
        }

        public static UniTask NextFrame(PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            return DelayFrame(1, timing, cancellationToken);
        }

        // Unity 2023.1+ form: ends at the end of the current frame (here: on this frame's tick).
        public static UniTask WaitForEndOfFrame(CancellationToken cancellationToken = default)
        {
            return DelayFrame(0, PlayerLoopTiming.Update, cancellationToken);
        }

        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            return UniTaskLoop.Wait(predicate, cancellationToken);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        private readonly Task<T> task;

        internal UniTask(Task<T> task)
        {
            this.task = task;
        }

        public TaskAwaiter<T> GetAwaiter()
        {
            return (task ?? Task.FromResult(default(T))).GetAwaiter();
        }
    }
}
