/*
 * Works out which keywords apply to an IKeywordable and builds a copy of its description with
 * those keywords bolded. The candidates are the configured keyword index plus one generated
 * keyword per item. Each candidate matches when its lowercase English text appears in the
 * lowercase English description at a word start. Extra, blacklisted, limited-use and mutually
 * exclusive rules then adjust the result. Keyword lists are cached per keywordable and highlighted
 * strings per description in static dictionaries that nothing here clears. The bolding step uses
 * localized text rather than English.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class KeywordParser
{
    /// <summary>
    /// Filled once on first use and reused by every later parse.
    /// </summary>
    static List<KeywordScriptableObject> generatedItemKeywords = new();
    /// <summary>
    /// A later call for the same object returns the stored list even if its description has
    /// changed. Callers receive the cached list itself.
    /// </summary>
    public static Dictionary<IKeywordable, List<KeywordScriptableObject>> cachedKeywords = new();
    public static Dictionary<string, string> cachedBoldStrings = new();
    
    public static List<KeywordScriptableObject> GetKeywordsInDescription(IKeywordable keywordable)
    {
        try {
            // look up from cache
            if (keywordable != null && cachedKeywords.TryGetValue(keywordable, out List<KeywordScriptableObject> cachedKeywordList))
                return cachedKeywordList;

            List<KeywordScriptableObject> allKeywords =
                ConstantsManager.BattleConfig.keywordIndex.objectList.Values.ToList();

            GenerateItemKeywords();
            allKeywords.AddRange(generatedItemKeywords);

            // Drops any keyword whose title equals the item's own name, case-insensitively, so an
            // item does not list itself.
            if (keywordable is ItemInstance item)
                allKeywords.RemoveAll(keyword => keyword.KeywordTitle.GetLocalizedString().ToLower() == item.ItemName.ToLower());

            List<KeywordScriptableObject> res = new List<KeywordScriptableObject>();

            // A null keywordable gives an empty list that is not cached.
            if (keywordable == null)
                return res;
            
            string description = keywordable.GetEnglishDescription().ToLower();
            foreach (KeywordScriptableObject keyword in allKeywords)
            {
                string keywordText = EffectsAPI.GetStringInSpecificLanguage(keyword.KeywordText, "en").ToLower();

                // Only the first occurrence is checked. It counts when it opens the text or
                // follows a space or comma. For "burn", the text "afterburn, burn" fails, because
                // the first hit follows 'r' and the later ", burn" is never examined.
                int i = description.IndexOf(keywordText);
                if (i != -1)
                {
                    bool isStringPreviousChar = i > 0;
                    bool isCharacterBeforeString = !isStringPreviousChar || description[i - 1] == ' ' || description[i - 1] == ',';
                    if (isCharacterBeforeString)
                    {
                        res.Add(keyword);
                    }
                }
            }

            // Additional keywords are added before the blacklist runs, so the blacklist removes
            // them too. The limited-use keyword is added afterwards and so is not filtered.
            res.AddRange(keywordable.GetAdditionalKeywords());
            res.RemoveAll(keyword => keywordable.GetBlacklistKeywords().Contains(keyword));
            
            if (keywordable is AttackInstance attack && attack.IsLimitedUse)
            {
                res.Add(ConstantsManager.BattleConfig.limitedUseKeyword);
            }
            

            RemoveMutuallyExclusiveKeywords(res);

            // store in cache
            cachedKeywords[keywordable] = res;
            return res;
        } catch (Exception e) {
            Debug.LogError("Error parsing keywords: " + e);
            return new List<KeywordScriptableObject>();
        }
    }

    static void GenerateItemKeywords()
    {
        if(generatedItemKeywords.Count > 0)
            return;
        
        foreach (ItemScriptableObject item in ConstantsManager.ItemIndex.objectList.Values.ToList())
        {
            KeywordScriptableObject keyword = ScriptableObject.CreateInstance<KeywordScriptableObject>();
            // Each item becomes a keyword whose title and text are both the item name and whose
            // description is the item description.
            keyword.Initialize(item.ItemNameLocalizedString, item.ItemNameLocalizedString, item.ItemDescriptionLocalizedString, null);
            generatedItemKeywords.Add(keyword);
        }
    }

    static void RemoveMutuallyExclusiveKeywords(List<KeywordScriptableObject> keywords)
    {
        // Iterates a snapshot while removing from the real list. If two keywords name each other
        // as exclusive, both are removed.
        foreach (KeywordScriptableObject keyword in keywords.ToList())
        {
            if (keyword.MutuallyExclusiveWording != null)
            {
                keywords.RemoveAll(k => k == keyword.MutuallyExclusiveWording);
            }
        }
    }

    public static string GetDescriptionWithKeywordsHighlighted(IKeywordable keywordable)
    {
        string description = keywordable.GetDescription();
        string originalDescription = description;

        // The cache key is the localized description string, so equal descriptions on different
        // objects share one result.
        if (description != null && cachedBoldStrings.TryGetValue(description, out string cachedDescription))
        {
            return cachedDescription;
        }

        List<KeywordScriptableObject> keywords = GetKeywordsInDescription(keywordable);

        // Drops any keyword whose localized text is contained in another keyword's text. With
        // "poison" and "deadly poison", only "deadly poison" is bolded, which avoids nested bold
        // tags.
        keywords = keywords.Where(keyword =>
        {
            return !keywords.Any(otherKeyword =>
            {
                return otherKeyword != keyword && otherKeyword.KeywordText.GetLocalizedString().Contains(keyword.KeywordText.GetLocalizedString());
            });
        }).ToList();
        
        foreach (KeywordScriptableObject keyword in keywords)
        {
            description = ReplaceStringWithBold(description, keyword.KeywordText.GetLocalizedString());
        }
        cachedBoldStrings.Add(originalDescription, description);

        return description;
    }

    /// <summary>
    /// Tries up to three spellings and returns the first one that changes the input: the exact
    /// phrase, then the phrase with an upper-case first letter, then with a lower-case first
    /// letter. Every occurrence of that spelling is wrapped in bold tags. An empty input or phrase
    /// logs a warning and returns the input unchanged.
    /// </summary>
    static string ReplaceStringWithBold(string input, string phraseToCheck)
    {
        if (input.Length == 0 || phraseToCheck.Length == 0)
        {
            Debug.LogWarning("Input or phrase to check is empty in ReplaceStringWithBold: " + input + " / " + phraseToCheck);
            return input;
        }

        string outputString = input.Replace(phraseToCheck, "<b>" + phraseToCheck + "</b>");
        
        if (outputString != input)
        {
            return outputString;
        }

        // try to replace first letter lowercase with uppercase
        
        phraseToCheck = phraseToCheck.First().ToString().ToUpper() + phraseToCheck[1..];
        outputString = input.Replace(phraseToCheck, "<b>" + phraseToCheck + "</b>");

        if (outputString != input)
        {
            return outputString;
        }
        
        // try to replace first letter uppercase with lowercase
        
        phraseToCheck = phraseToCheck.First().ToString().ToLower() + phraseToCheck[1..];
        outputString = input.Replace(phraseToCheck, "<b>" + phraseToCheck + "</b>");
        
        return outputString;
    }
    
    
}
