using System.Collections.Generic;

// An ability whose description is scanned for keywords (attacks, talents, items)
public interface IKeywordable
{
    string GetDescription();
    string GetEnglishDescription();
    List<KeywordScriptableObject> GetAdditionalKeywords();
    List<KeywordScriptableObject> GetBlacklistKeywords();
}
