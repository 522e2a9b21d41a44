// Stand-in for UnityEngine.SceneManagement.LoadSceneMode: a plain stand-in, not Unity's code.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }
}
