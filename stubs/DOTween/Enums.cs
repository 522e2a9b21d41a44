// Stand-in for DOTween's enums and callbacks (DG.Tweening): a plain stand-in, not the vendor's code.
namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate void TweenCallback<in T>(T value);

    public enum Ease
    {
        Linear = 1,
        InSine,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        InOutQuad,
        InOutCubic = 10,
        OutQuart = 12,
        OutQuint = 15,
        InBack = 26,
        OutBack,
        InOutBack,
        OutBounce = 30
    }

    public enum LoopType
    {
        Yoyo = 1
    }

    // Every update type advances on the stand-in frame loop's tick.
    public enum UpdateType
    {
        Fixed = 2
    }

    public enum ShakeRandomnessMode
    {
        Full,
        Harmonic
    }
}
