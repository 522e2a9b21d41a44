// Stand-in for UnityEngine.UI.Scrollbar: a plain stand-in, not Unity's code. A selectable; no handle is drawn.
namespace UnityEngine.UI
{
    public class Scrollbar : Selectable
    {
    }
}
