// Stand-in for UnityEngine.FindObjectsInactive: a plain stand-in, not Unity's code.
namespace UnityEngine
{
    public enum FindObjectsInactive
    {
        Exclude,
        Include
    }
}
