// Stand-in for DOTween's Tween and Tweener (DG.Tweening): a plain stand-in, not the vendor's code.
// A tween's position runs from 0 to delay + duration * loops; Goto writes the value for a position.
using System;
using System.Threading.Tasks;

namespace DG.Tweening
{
    public abstract class Tween
    {
        public float timeScale = 1f;
        internal object target;
        internal object id;
        internal float delay;
        internal float duration;
        internal float position;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal float overshoot = 1.70158f;
        internal bool isIndependentUpdate;
        internal bool isSpeedBased;
        internal bool active = true;
        internal bool started;
        internal bool isComplete;
        internal Sequence parent;
        internal TweenCallback onStart;
        internal TweenCallback onUpdate;
        internal TweenCallback onComplete;
        private TaskCompletionSource done;

        internal Tween()
        {
        }

        internal float FullDuration => delay + (loops < 0 ? float.PositiveInfinity : duration * loops);

        internal virtual void Startup()
        {
        }

        // p: 0..1 within the current loop; callbacks: false when completing or killing (Sequence callbacks are skipped then)
        internal abstract void Apply(float p, bool callbacks);

        internal void Goto(float to, bool callbacks)
        {
            // Goto returns at once while isComplete is set, and Sequence.Apply does not clear it
            // for nested tweens, so inside a looping or yoyo Sequence a nested tween stays at its
            // end value after the first pass; DOTween's sequences replay nested tweens on each
            // loop.
            if (!active || isComplete)
            {
                return;
            }
            if (target is UnityEngine.Object unityObject && unityObject == null)
            {
                KillTween(false);
                return;
            }
            position = to;
            if (position < delay)
            {
                return;
            }
            if (!started)
            {
                started = true;
                Startup();
                onStart?.Invoke();
            }
            float time = position - delay;
            bool end = loops >= 0 && time >= duration * loops;
            int loop = end ? Math.Max(loops - 1, 0) : duration > 0f ? (int)(time / duration) : 0;
            float p = end || duration <= 0f ? 1f : time / duration - loop;
            if (loopType == LoopType.Yoyo && loop % 2 == 1)
            {
                p = 1f - p;
            }
            Apply(p, callbacks);
            onUpdate?.Invoke();
            if (end)
            {
                isComplete = true;
                onComplete?.Invoke();
                done?.TrySetResult();
                if (parent == null)
                {
                    KillTween(false);
                }
            }
        }

        internal virtual void KillTween(bool complete)
        {
            if (complete && loops >= 0)
            {
                Goto(FullDuration, false);
            }
            active = false;
            done?.TrySetResult();
        }

        internal Task WaitForEnd()
        {
            done ??= new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            if (!active || isComplete)
            {
                done.TrySetResult();
            }
            return done.Task;
        }

        internal float Eased(float p)
        {
            if (p <= 0f || p >= 1f || ease == Ease.Linear)
            {
                return p;
            }
            string name = ease.ToString();
            if (name.StartsWith("InOut"))
            {
                return p < 0.5f ? EaseIn(name.Substring(5), 2f * p) / 2f : 1f - EaseIn(name.Substring(5), 2f - 2f * p) / 2f;
            }
            return name.StartsWith("In") ? EaseIn(name.Substring(2), p) : 1f - EaseIn(name.Substring(3), 1f - p);
        }

        private float EaseIn(string curve, float p)
        {
            switch (curve)
            {
                case "Sine": return 1f - MathF.Cos(p * MathF.PI / 2f);
                case "Quad": return p * p;
                case "Cubic": return p * p * p;
                case "Quart": return p * p * p * p;
                case "Quint": return p * p * p * p * p;
                case "Back": return p * p * ((overshoot + 1f) * p - overshoot);
                case "Bounce": return 1f - OutBounce(1f - p);
                default: return p;
            }
        }

        private static float OutBounce(float p)
        {
            if (p < 1f / 2.75f)
            {
                return 7.5625f * p * p;
            }
            if (p < 2f / 2.75f)
            {
                p -= 1.5f / 2.75f;
                return 7.5625f * p * p + 0.75f;
            }
            if (p < 2.5f / 2.75f)
            {
                p -= 2.25f / 2.75f;
                return 7.5625f * p * p + 0.9375f;
            }
            p -= 2.625f / 2.75f;
            return 7.5625f * p * p + 0.984375f;
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener()
        {
        }

        // From(): the end value becomes the start and the current value the end.
        internal abstract void SetFrom();
    }
}
