// Stand-in for Unity's frame loop (the host drives it): a plain stand-in, not Unity's code.
// RunFrame: posted continuations, Start, FixedUpdate (fixed steps), Update, coroutines, due Invokes, LateUpdate,
// Tick (UniTask waits, tweens), posted continuations again, end-of-frame destroys, FrameEnded.
using System;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        private static float fixedTime;

        internal static event Action Tick;

        internal static event Action FrameEnded;

        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            MainThreadContext.Install();
            Time.Advance(deltaTime);
            SceneManagement.SceneManager.ProcessPending();
            MainThreadContext.Instance.Drain();
            MonoBehaviour.RunStarts();
            fixedTime = Math.Min(fixedTime + Time.deltaTime, 1f / 3f);
            while (fixedTime >= Time.fixedDeltaTime)
            {
                fixedTime -= Time.fixedDeltaTime;
                MonoBehaviour.RunMessage("FixedUpdate");
            }
            MonoBehaviour.RunMessage("Update");
            Coroutine.RunAll();
            MonoBehaviour.RunInvokes();
            MonoBehaviour.RunMessage("LateUpdate");
            Raise(Tick);
            MainThreadContext.Instance.Drain();
            Object.ProcessDestroys();
            MonoBehaviour.Sweep();
            Raise(FrameEnded);
        }

        private static void Raise(Action handlers)
        {
            foreach (Action handler in handlers?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                try
                {
                    handler();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
