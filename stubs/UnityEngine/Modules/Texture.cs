// Stand-in for UnityEngine.Texture, Texture2D and Sprite: held references, no pixels. Not Unity's code.
namespace UnityEngine
{
    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; }
    }
}
