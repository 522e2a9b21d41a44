// Stand-in for UnityEngine.Localization.Metadata.IMetadata: a plain stand-in, not Unity's code.
namespace UnityEngine.Localization.Metadata
{
    public interface IMetadata
    {
    }
}
