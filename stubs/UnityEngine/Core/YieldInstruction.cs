// Stand-in for UnityEngine.YieldInstruction: a plain stand-in, not Unity's code.
namespace UnityEngine
{
    public class YieldInstruction
    {
    }
}
