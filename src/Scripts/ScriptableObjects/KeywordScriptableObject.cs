/*
 * A keyword asset pairing its localized wording, info-panel title and description, an icon, and an
 * optional keyword whose wording excludes it. Initialize lets code overwrite the first four
 * fields, leaving mutuallyExclusiveWording as it was.
 */
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "Keyword", menuName = "ScriptableObjects/Keyword", order = 1)]
public class KeywordScriptableObject : ScriptableObject
{
    // The words found in descriptions, the title of the info panel, its text and icon
    [SerializeField] private LocalizedString keywordText;
    [SerializeField] private LocalizedString keywordTitle;
    [SerializeField] private LocalizedString keywordDescription;
    [SerializeField] private Sprite icon;
    [SerializeField] private KeywordScriptableObject mutuallyExclusiveWording;

    public LocalizedString KeywordText => keywordText;
    public LocalizedString KeywordTitle => keywordTitle;
    /// <summary>
    /// Only the description is resolved here; the text and title go out as LocalizedString for the
    /// caller to resolve.
    /// </summary>
    public string KeywordDescription => keywordDescription.GetLocalizedString();
    public Sprite Icon => icon;
    public KeywordScriptableObject MutuallyExclusiveWording => mutuallyExclusiveWording;

    public void Initialize(LocalizedString text, LocalizedString title, LocalizedString description, Sprite keywordIcon)
    {
        keywordText = text;
        keywordTitle = title;
        keywordDescription = description;
        icon = keywordIcon;
    }
}
