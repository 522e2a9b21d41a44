// Stand-in for TMPro.TMP_TextInfo: a plain stand-in, not Unity's code. One entry per character of the text without its rich-text tags.
namespace TMPro
{
    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo;

        internal TMP_TextInfo(string visibleText)
        {
            characterCount = visibleText.Length;
            characterInfo = new TMP_CharacterInfo[characterCount];
            for (var i = 0; i < characterCount; i++)
            {
                characterInfo[i].isVisible = !char.IsWhiteSpace(visibleText[i]);
            }
        }
    }
}
