// Stand-in for Cysharp's UniTask (Cysharp.Threading.Tasks): a plain stand-in over Task, not the vendor's code.
using System;
using System.Runtime.CompilerServices;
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

        /// <summary>
        /// The PlayerLoopTiming argument is ignored, as in every wait of this stub, while UniTask
        /// resumes the wait at the chosen timing.
        /// </summary>
        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update)
        {
            return WaitForSeconds(millisecondsDelay / 1000f, ignoreTimeScale, delayTiming);
        }

        public static UniTask WaitForSeconds(float duration, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update)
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
            });
        }

        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update)
        {
            int end = Time.frameCount + delayFrameCount;
            return UniTaskLoop.Wait(() => Time.frameCount >= end);
        }

        public static UniTask NextFrame(PlayerLoopTiming timing = PlayerLoopTiming.Update)
        {
            return DelayFrame(1, timing);
        }

        // Unity 2023.1+ form: ends at the end of the current frame (here: on this frame's tick).
        public static UniTask WaitForEndOfFrame()
        {
            return DelayFrame(0, PlayerLoopTiming.Update);
        }

        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update)
        {
            return UniTaskLoop.Wait(predicate);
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
