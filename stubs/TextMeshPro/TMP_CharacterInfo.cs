// Stand-in for TMPro.TMP_CharacterInfo: a plain stand-in, not Unity's code.
namespace TMPro
{
    public struct TMP_CharacterInfo
    {
        public bool isVisible;
    }
}
