using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "LorePage", menuName = "ScriptableObjects/Lore Page", order = 1)]
public class LorePageScriptableObject : ScriptableObject
{
    public LocalizedString title;
    public LocalizedString description;
    public PageType pageType;
    [SerializeField] private OffsetedIllustration illustration;

    public OffsetedIllustration Illustration => illustration;

    // Position in the order in which the pages unlock, -1 when the page is not in it
    public int GetUnlockOrder()
    {
        return ConstantsManager.LorePageIndex.GetLorePageIndex(this);
    }

    public enum PageType
    {
        Story,
        Report
    }
}
