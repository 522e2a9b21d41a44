// Stand-in for UnityEngine.WaitForSeconds (scaled time): a plain stand-in, not Unity's code.
namespace UnityEngine
{
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }
}
