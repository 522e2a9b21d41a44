// Stand-in for TMPro.FontStyles: a plain stand-in, not Unity's code (the vendor's flag values).
using System;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0x0,
        Italic = 0x2,
        Strikethrough = 0x40
    }
}
