/*
 * Index of lore pages whose queries read lorePageOrder's list rather than the index entries, so
 * positions follow that list.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "LorePageIndex", menuName = "ScriptableObjects/Indexes/Lore Page Index")]
public class LorePageIndex : AbstractIndex<LorePageScriptableObject>
{
    // The order in which the pages unlock
    public AllLorePagesScriptableObject lorePageOrder;

    public List<LorePageScriptableObject> GetLorePagesByType(LorePageScriptableObject.PageType pageType)
    {
        // Pages keep their order from that list.
        return lorePageOrder.allLorePages.FindAll(page => page.pageType == pageType);
    }

    public int GetLorePageIndex(LorePageScriptableObject lorePage)
    {
        // -1 when the page is not in the list.
        return lorePageOrder.allLorePages.IndexOf(lorePage);
    }

    public LorePageScriptableObject GetLorePageInOrderAtIndex(int index)
    {
        List<LorePageScriptableObject> pages = lorePageOrder.allLorePages;
        // Out of range gives null, e.g. 5 with five pages.
        return index >= 0 && index < pages.Count ? pages[index] : null;
    }
}
