// Stand-in for TMPro.TextMeshProUGUI: a plain stand-in, not Unity's code (a TMP_Text on a canvas; nothing is drawn).
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
