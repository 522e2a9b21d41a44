// Stand-in for UnityEngine.WaitForSecondsRealtime (unscaled time): a plain stand-in, not Unity's code.
namespace UnityEngine
{
    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSecondsRealtime(float time)
        {
            Seconds = time;
        }
    }
}
