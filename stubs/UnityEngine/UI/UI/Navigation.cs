// Stand-in for UnityEngine.UI.Navigation, ColorBlock and SpriteState: a plain stand-in, not Unity's code.
using System;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        [SerializeField] private Mode m_Mode;
        [SerializeField] private Selectable m_SelectOnUp;
        [SerializeField] private Selectable m_SelectOnDown;
        [SerializeField] private Selectable m_SelectOnLeft;
        [SerializeField] private Selectable m_SelectOnRight;

        public Mode mode { get => m_Mode; set => m_Mode = value; }
        public Selectable selectOnUp { get => m_SelectOnUp; set => m_SelectOnUp = value; }
        public Selectable selectOnDown { get => m_SelectOnDown; set => m_SelectOnDown = value; }
        public Selectable selectOnLeft { get => m_SelectOnLeft; set => m_SelectOnLeft = value; }
        public Selectable selectOnRight { get => m_SelectOnRight; set => m_SelectOnRight = value; }

        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }

        /// <summary>
        /// Unlike Unity's default block, this holds no highlighted or pressed colour and no fade
        /// duration.
        /// </summary>
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color(1f, 1f, 1f, 1f),
            selectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            disabledColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 0.5019608f),
            colorMultiplier = 1f
        };
    }

    [Serializable]
    public struct SpriteState
    {
        public Sprite selectedSprite { get; }
    }
}
