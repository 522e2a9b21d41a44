// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic: a plain stand-in, not Unity's code. Held values; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        private static Material defaultGraphicMaterial;

        // With none set, Unity's shared default UI material.
        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultGraphicMaterial ??= new Material { name = "Default UI Material" };
            set => m_Material = value;
        }

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public virtual bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        public RectTransform rectTransform => GetComponent<RectTransform>();
    }

    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField] private bool m_Maskable = true;

        public bool maskable
        {
            get => m_Maskable;
            set => m_Maskable = value;
        }
    }
}
