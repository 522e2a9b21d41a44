// Stand-in for DOTween's DOTween class and tween manager (DG.Tweening): a plain stand-in, not the vendor's code.
// Root tweens advance on PlayerLoop.Tick by Time.deltaTime (Time.unscaledDeltaTime with SetUpdate(true)) times their timeScale.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        private static readonly List<Tween> tweens = new List<Tween>();

        static DOTween()
        {
            Ops<float>.Set((a, b, p) => a + (b - a) * p, null, (a, b) => Math.Abs(b - a));
            Ops<int>.Set((a, b, p) => (int)Math.Round(a + (b - a) * p), null, null);
            Ops<Vector2>.Set((a, b, p) => a + (b - a) * p, (a, b) => a + b, null);
            Ops<Vector3>.Set((a, b, p) => a + (b - a) * p, (a, b) => a + b, (a, b) => (b - a).magnitude);
            Ops<Color>.Set(Color.LerpUnclamped, null, null);
            PlayerLoop.Tick += Update;
        }

        public static Sequence Sequence()
        {
            return Add(new Sequence());
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Make<float, FloatOptions>(getter, setter, endValue, duration, null);
        }

        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return Make<int, NoOptions>(getter, setter, endValue, duration, null);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return Make<Vector2, VectorOptions>(getter, setter, endValue, duration, null);
        }

        /// <summary>
        /// The destroy flag is ignored here; in DOTween, true also destroys its internal component
        /// and resets its settings.
        /// </summary>
        public static void Clear(bool destroy = false)
        {
            foreach (Tween t in tweens.ToArray())
            {
                t.KillTween(false);
            }
            tweens.Clear();
        }

        internal static TweenerCore<T, T, TOptions> Make<T, TOptions>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, object target)
            where TOptions : struct
        {
            return Add(new TweenerCore<T, T, TOptions>(getter, setter, endValue, duration) { target = target });
        }

        /// <summary>
        /// Matches by target reference only; DOTween's Kill also kills tweens whose id equals the
        /// given object.
        /// </summary>
        internal static int Kill(object target, bool complete)
        {
            int killed = 0;
            foreach (Tween t in tweens.ToArray())
            {
                if (t.active && t.parent == null && ReferenceEquals(t.target, target))
                {
                    t.KillTween(complete);
                    killed++;
                }
            }
            return killed;
        }

        private static T Add<T>(T t) where T : Tween
        {
            tweens.Add(t);
            return t;
        }

        private static void Update()
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (!t.active || t.parent != null)
                {
                    continue;
                }
                try
                {
                    t.Goto(t.position + (t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime) * t.timeScale, true);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    t.KillTween(false);
                }
            }
            tweens.RemoveAll(t => !t.active || t.parent != null);
        }
    }
}
