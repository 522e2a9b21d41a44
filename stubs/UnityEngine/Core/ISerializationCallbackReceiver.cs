// Stand-in for UnityEngine.ISerializationCallbackReceiver: a plain stand-in, not Unity's code.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();

        void OnAfterDeserialize();
    }
}
