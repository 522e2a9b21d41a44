// Stand-in for DOTween's TweenSettingsExtensions (DG.Tweening): a plain stand-in, not the vendor's code.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            t.ease = ease;
            t.overshoot = overshoot;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        /// <summary>
        /// This stub ignores updateType and only stores isIndependentUpdate; DOTween's SetUpdate
        /// also moves the tween to the given update loop.
        /// </summary>
        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween
        {
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetId<T>(this T t, object objectId) where T : Tween
        {
            t.id = objectId;
            return t;
        }

        // The duration given to the tween is then a speed in units per second.
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween
        {
            t.isSpeedBased = isSpeedBased;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T From<T>(this T t, bool isRelative = false) where T : Tweener
        {
            t.SetFrom();
            return t;
        }

        /// <summary>
        /// Here setImmediately and isRelative are ignored, so the start value is always applied at
        /// once and taken as absolute; DOTween honours both arguments.
        /// </summary>
        public static TweenerCore<T1, T2, TPlugOptions> From<T1, T2, TPlugOptions>(this TweenerCore<T1, T2, TPlugOptions> t, T2 fromValue,
            bool setImmediately = true, bool isRelative = false) where TPlugOptions : struct
        {
            t.SetStart(fromValue);
            return t;
        }

        public static TweenerCore<Color, Color, ColorOptions> From(this TweenerCore<Color, Color, ColorOptions> t, float fromAlphaValue,
            bool setImmediately = true, bool isRelative = false)
        {
            Color from = t.getter();
            from.a = fromAlphaValue;
            t.SetStart(from);
            return t;
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> From(this TweenerCore<Vector3, Vector3, VectorOptions> t, float fromValue,
            bool setImmediately = true, bool isRelative = false)
        {
            return t.From(new Vector3(fromValue, fromValue, fromValue), setImmediately, isRelative);
        }
    }
}
