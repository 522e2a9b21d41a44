// Stand-in for UnityEngine.FindObjectsSortMode: a plain stand-in, not Unity's code.
namespace UnityEngine
{
    public enum FindObjectsSortMode
    {
        None
    }
}
