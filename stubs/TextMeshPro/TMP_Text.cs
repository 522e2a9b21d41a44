// Stand-in for TMPro.TMP_Text: a plain stand-in, not Unity's code. Nothing is rendered: the preferred and rendered sizes
// are a plain estimate (a glyph is half the font size wide, a line 1.2 font sizes high, wrapped at the rect's width).
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private const float GlyphWidth = 0.5f;
        private const float LineHeight = 1.2f;

        [SerializeField] protected string m_text = "";
        [SerializeField] protected float m_fontSize = 36;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected Vector4 m_margin;
        [SerializeField] protected int m_maxVisibleCharacters = 99999;
        [System.NonSerialized] private TMP_TextInfo m_textInfo;
        [System.NonSerialized] private string m_parsedText;

        public virtual string text
        {
            get => m_text;
            set => m_text = value;
        }

        public float alpha
        {
            get => color.a;
            set
            {
                var c = color;
                c.a = value;
                color = c;
            }
        }

        public float fontSize
        {
            get => m_fontSize;
            set => m_fontSize = value;
        }

        public FontStyles fontStyle
        {
            get => m_fontStyle;
            set => m_fontStyle = value;
        }

        public virtual Vector4 margin
        {
            get => m_margin;
            set => m_margin = value;
        }

        public int maxVisibleCharacters
        {
            get => m_maxVisibleCharacters;
            set => m_maxVisibleCharacters = value;
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_textInfo == null || m_parsedText != m_text)
                {
                    ForceMeshUpdate();
                }
                return m_textInfo;
            }
        }

        public float preferredWidth => Measure(false).x + m_margin.x + m_margin.z;

        public float preferredHeight => Measure(true).y + m_margin.y + m_margin.w;

        /// <summary>
        /// Both arguments are ignored; only the character info is rebuilt from the tag-stripped
        /// text.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            m_parsedText = m_text;
            m_textInfo = new TMP_TextInfo(VisibleText());
        }

        /// <summary>
        /// onlyVisibleCharacters is ignored and the wrapped estimate is returned: 10 glyphs at size
        /// 36 in a 100-wide rect give (100, 86.4).
        /// </summary>
        public Vector2 GetRenderedValues(bool onlyVisibleCharacters)
        {
            return Measure(true);
        }

        /// <summary>
        /// Removes every &lt;...&gt; span, known tag or not, while TextMeshPro shows tags it does
        /// not recognize as text.
        /// </summary>
        private string VisibleText() => m_text == null ? "" : Regex.Replace(m_text, "<[^<>]*>", "");

        private Vector2 Measure(bool wrap)
        {
            var visible = VisibleText();
            if (visible.Length == 0)
            {
                return Vector2.zero;
            }
            var rect = rectTransform;
            var available = wrap && rect != null ? rect.rect.width - m_margin.x - m_margin.z : 0f;
            float width = 0f, lines = 0f;
            foreach (var line in visible.Split('\n'))
            {
                var lineWidth = line.Length * m_fontSize * GlyphWidth;
                if (available > 0f)
                {
                    lines += Mathf.Max(1f, System.MathF.Ceiling(lineWidth / available));
                    lineWidth = Mathf.Min(lineWidth, available);
                }
                else
                {
                    lines++;
                }
                width = Mathf.Max(width, lineWidth);
            }
            return new Vector2(width, lines * m_fontSize * LineHeight);
        }
    }
}
