// Stand-in for UnityEngine.Rendering.Volume and VolumeProfile: held references, no post-processing. Not Unity's code.
namespace UnityEngine.Rendering
{
    public class VolumeProfile : ScriptableObject
    {
    }

    public class Volume : MonoBehaviour
    {
        public VolumeProfile profile { get; set; }
    }
}
