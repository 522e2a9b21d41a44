// Stand-in for DOTween's DOVirtual (DG.Tweening): a plain stand-in, not the vendor's code.
namespace DG.Tweening
{
    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            return DOTween.Sequence().InsertCallback(delay, callback).SetUpdate(ignoreTimeScale);
        }

        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            float value = from;
            return DOTween.To(() => value, x =>
            {
                value = x;
                onVirtualUpdate(x);
            }, to, duration);
        }
    }
}
