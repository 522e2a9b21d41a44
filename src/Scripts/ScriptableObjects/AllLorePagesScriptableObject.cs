/*
 * Holds the full list of lore pages and splits it by page type. Each read builds a new filtered
 * list, and a page whose type is neither Story nor Report is in neither list.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "_All Lore Pages", menuName = "ScriptableObjects/All Lore Pages Scriptable Object", order = 1)]
public class AllLorePagesScriptableObject : ScriptableObject
{
    public List<LorePageScriptableObject> allLorePages;

    public List<LorePageScriptableObject> Stories => allLorePages.FindAll(lorePage => lorePage.pageType == LorePageScriptableObject.PageType.Story);
    public List<LorePageScriptableObject> Reports => allLorePages.FindAll(lorePage => lorePage.pageType == LorePageScriptableObject.PageType.Report);
}
