// Stand-in for DOTween's ShortcutExtensions (DG.Tweening): a plain stand-in, not the vendor's code.
// Shakes and punches are deterministic offsets that end at the start value.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Make<Vector3, VectorOptions>(() => target.position, x => target.position = x, endValue, duration, target);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration)
        {
            return DOTween.Make<float, FloatOptions>(() => target.position.x,
                x => target.position = new Vector3(x, target.position.y, target.position.z), endValue, duration, target);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            return DOTween.Make<float, FloatOptions>(() => target.position.y,
                y => target.position = new Vector3(target.position.x, y, target.position.z), endValue, duration, target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Make<Vector3, VectorOptions>(() => target.localPosition, x => target.localPosition = x, endValue, duration, target);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return DOTween.Make<float, FloatOptions>(() => target.localPosition.y,
                y => target.localPosition = new Vector3(target.localPosition.x, y, target.localPosition.z), endValue, duration, target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Make<Vector3, VectorOptions>(() => target.localScale, x => target.localScale = x, endValue, duration, target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            // Each Euler component moves straight to its end value, so going from 350 to 10
            // degrees turns 340 degrees backwards; DOTween's default rotate mode takes the
            // shortest way, 20 degrees.
            return DOTween.Make<Vector3, VectorOptions>(() => target.localEulerAngles, x => target.localEulerAngles = x, endValue, duration, target);
        }

        public static Tweener DOBlendableLocalMoveBy(this Transform target, Vector3 byValue, float duration)
        {
            Vector3 done = Vector3.zero;
            return DOTween.Make<Vector3, VectorOptions>(() => done, x =>
            {
                target.localPosition += x - done;
                done = x;
            }, byValue, duration, target);
        }

        public static Tweener DOBlendableLocalRotateBy(this Transform target, Vector3 byValue, float duration)
        {
            Vector3 done = Vector3.zero;
            return DOTween.Make<Vector3, VectorOptions>(() => done, x =>
            {
                target.localEulerAngles += x - done;
                done = x;
            }, byValue, duration, target);
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Offset(() => target.localScale, x => target.localScale = x, duration, target, p => Punch(punch, p, vibrato, elasticity));
        }

        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Offset(() => target.localPosition, x => target.localPosition = x, duration, target, p => Punch(punch, p, vibrato, elasticity));
        }

        public static Tweener DOBlendablePunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            Vector3 done = Vector3.zero;
            return Offset(() => done, x =>
            {
                target.localEulerAngles += x - done;
                done = x;
            }, duration, target, p => Punch(punch, p, vibrato, elasticity));
        }

        /// <summary>
        /// snapping and randomnessMode are ignored; DOTween uses them to round positions and to
        /// choose how random the shake directions are.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f,
            bool snapping = false, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            return Offset(() => target.position, x => target.position = x, duration, target, p => Shake(p, strength, vibrato, randomness, fadeOut));
        }

        /// <summary>
        /// randomnessMode is ignored.
        /// </summary>
        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f,
            bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            return Offset(() => target.localScale, x => target.localScale = x, duration, target, p => Shake(p, strength, vibrato, randomness, fadeOut));
        }

        public static TweenerCore<float, float, FloatOptions> DOFloat(this Material target, float endValue, string property, float duration)
        {
            // No HasProperty check; DOTween logs a missing property and returns null instead of
            // tweening.
            return DOTween.Make<float, FloatOptions>(() => target.GetFloat(property), x => target.SetFloat(property, x), endValue, duration, target);
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        internal static TweenerCore<T, T, VectorOptions> Offset<T>(DOGetter<T> getter, DOSetter<T> setter, float duration, object target, Func<float, T> offset)
        {
            TweenerCore<T, T, VectorOptions> t = DOTween.Make<T, VectorOptions>(getter, setter, default, duration, target);
            t.offset = offset;
            return t;
        }

        // Oscillates vibrato times along punch, dying out by the end; elasticity scales the swings back.
        private static Vector3 Punch(Vector3 punch, float p, int vibrato, float elasticity)
        {
            float swing = MathF.Sin(p * MathF.PI * Math.Max(vibrato, 1));
            return punch * ((swing < 0f ? swing * elasticity : swing) * (1f - p));
        }

        // Jumps vibrato times between points of the given strength, each turned by (180 - randomness) degrees.
        internal static Vector3 Shake(float p, float strength, int vibrato, float randomness, bool fadeOut)
        {
            float angle = (int)(p * Math.Max(vibrato, 1)) * (180f - randomness) * MathF.PI / 180f + MathF.PI / 4f;
            float size = strength * (fadeOut ? 1f - p : 1f);
            return new Vector3(MathF.Cos(angle) * size, MathF.Sin(angle) * size, 0f);
        }
    }
}
