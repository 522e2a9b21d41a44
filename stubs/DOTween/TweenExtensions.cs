// Stand-in for DOTween's TweenExtensions and its async module (DG.Tweening): a plain stand-in, not the vendor's code.
using System.Threading.Tasks;

namespace DG.Tweening
{
    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            t?.KillTween(complete);
        }

        public static void Complete(this Tween t)
        {
            if (t != null && t.loops >= 0)
            {
                t.Goto(t.FullDuration, false);
            }
        }

        // Tweens play from their creation on; Play keeps them playing.
        public static T Play<T>(this T t) where T : Tween
        {
            return t;
        }

        public static bool IsActive(this Tween t)
        {
            return t != null && t.active;
        }

        // Ends when the tween completes or is killed.
        public static Task AsyncWaitForCompletion(this Tween t)
        {
            return t == null ? Task.CompletedTask : t.WaitForEnd();
        }
    }
}
