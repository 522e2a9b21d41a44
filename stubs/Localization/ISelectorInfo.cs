// Stand-in for UnityEngine.Localization.SmartFormat.Core.Extensions.ISelectorInfo: a plain stand-in, not Unity's code.
namespace UnityEngine.Localization.SmartFormat.Core.Extensions
{
    public interface ISelectorInfo
    {
    }
}
