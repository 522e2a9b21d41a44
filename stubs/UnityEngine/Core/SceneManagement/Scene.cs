// Stand-in for UnityEngine.SceneManagement.Scene (a handle to a loaded scene): a plain stand-in, not Unity's code.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(int handle)
        {
            Handle = handle;
        }

        internal int Handle { get; }

        public string name => SceneManager.NameOf(Handle);
    }
}
