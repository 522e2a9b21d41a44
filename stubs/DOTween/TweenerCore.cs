// Stand-in for DOTween's TweenerCore (DG.Tweening.Core): a plain stand-in, not the vendor's code.
// Tweens a value from its start (read when the tween starts, after its delay) to its end value through getter and
// setter; shakes and punches write start + offset(p) instead, with offset(1) = 0.
using System;

namespace DG.Tweening.Core
{
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        internal readonly DOGetter<T2> getter;
        internal readonly DOSetter<T2> setter;
        internal T2 startValue;
        internal T2 endValue;
        internal Func<float, T2> offset;
        private bool startSet;

        internal TweenerCore(DOGetter<T2> getter, DOSetter<T2> setter, T2 endValue, float duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
        }

        internal override void Startup()
        {
            if (!startSet)
            {
                startValue = getter();
            }
            if (isSpeedBased)
            {
                duration = Ops<T2>.Distance(startValue, endValue) / duration;
            }
        }

        internal override void Apply(float p, bool callbacks)
        {
            float e = Eased(p);
            if (offset == null)
            {
                setter(Ops<T2>.Lerp(startValue, endValue, e));
            }
            else
            {
                setter(p >= 1f ? startValue : Ops<T2>.Add(startValue, offset(e)));
            }
        }

        internal override void SetFrom()
        {
            T2 from = endValue;
            endValue = getter();
            SetStart(from);
        }

        internal void SetStart(T2 from)
        {
            startValue = from;
            startSet = true;
            setter(from);
        }
    }

    // Arithmetic of the tweened value types, set once by DOTween.
    internal static class Ops<T>
    {
        internal static Func<T, T, float, T> Lerp;
        internal static Func<T, T, T> Add;
        internal static Func<T, T, float> Distance;

        internal static void Set(Func<T, T, float, T> lerp, Func<T, T, T> add, Func<T, T, float> distance)
        {
            Lerp = lerp;
            Add = add;
            Distance = distance;
        }
    }
}
