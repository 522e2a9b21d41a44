/// <summary>
/// Reports how many lore pages of the chosen display type are unlocked and how many exist in total,
/// for the base selector to show. Story and Reports each count one page type, and Total sums both
/// types on both sides. For example, 3 story and 2 report pages unlocked out of 10 and 5 gives 5 of
/// 15 for Total.
/// </summary>
public class StoryDiarySelector : AbstractDiarySelector
{
    public enum DisplayType
    {
        Story,
        Reports,
        Total
    }

    public DisplayType displayType = DisplayType.Story;

    protected override int GetCurrentNumber()
    {
        if (displayType == DisplayType.Total)
        {
            return UnlockablesManager.GetNumberOfUnlockedLorePagesByType(LorePageScriptableObject.PageType.Story)
                + UnlockablesManager.GetNumberOfUnlockedLorePagesByType(LorePageScriptableObject.PageType.Report);
        }

        // Story and Reports map to their own page type here; Total has already returned above.
        return UnlockablesManager.GetNumberOfUnlockedLorePagesByType(displayType == DisplayType.Story
            ? LorePageScriptableObject.PageType.Story : LorePageScriptableObject.PageType.Report);
    }

    protected override int GetMaxNumber()
    {
        if (displayType == DisplayType.Story)
        {
            return ConstantsManager.LorePageIndex.GetLorePagesByType(LorePageScriptableObject.PageType.Story).Count;
        }
        else if (displayType == DisplayType.Reports)
        {
            return ConstantsManager.LorePageIndex.GetLorePagesByType(LorePageScriptableObject.PageType.Report).Count;
        }
        else if (displayType == DisplayType.Total)
        {
            return ConstantsManager.LorePageIndex.GetLorePagesByType(LorePageScriptableObject.PageType.Story).Count
                + ConstantsManager.LorePageIndex.GetLorePagesByType(LorePageScriptableObject.PageType.Report).Count;
        }
        // Reached only for a display type outside the three listed, and gives a maximum of zero.
        return 0;
    }
}
