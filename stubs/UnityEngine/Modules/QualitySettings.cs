// Stand-in for UnityEngine.QualitySettings: held values, not Unity's code.
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
