// Stand-in for DOTween's core delegates and plug-in option types (DG.Tweening.Core, DG.Tweening.Plugins.Options):
// a plain stand-in, not the vendor's code.
namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions
    {
    }

    public struct NoOptions
    {
    }

    public struct VectorOptions
    {
    }

    public struct ColorOptions
    {
    }
}
