// Stand-in for UnityEngine.RuntimeInitializeLoadType: a plain stand-in, not Unity's code.
namespace UnityEngine
{
    public enum RuntimeInitializeLoadType
    {
        AfterSceneLoad,
        BeforeSceneLoad
    }
}
