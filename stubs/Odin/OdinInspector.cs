// Stand-in for Odin Inspector's serialized base classes (Sirenix.OdinInspector): a plain stand-in, not Sirenix's code.
namespace Sirenix.OdinInspector
{
    public abstract class SerializedMonoBehaviour : UnityEngine.MonoBehaviour
    {
    }

    public abstract class SerializedScriptableObject : UnityEngine.ScriptableObject
    {
    }
}
