// Stand-in for UnityEngine.UI layout groups and LayoutRebuilder: a plain stand-in, not Unity's code. Held values; no layout is computed.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();

        public RectOffset padding => m_Padding;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;

        public float spacing
        {
            get => m_Spacing;
            set => m_Spacing = value;
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
