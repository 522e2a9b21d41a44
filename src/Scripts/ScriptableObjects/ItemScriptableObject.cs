/*
 * An item's authored data: localized name, description and optional flavor text, the illustration
 * with its offset, the card color, a non-targetable flag, keyword lists to add and to block, and
 * an effect stored by reference so any AbstractItemEffect subclass fits.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "Item", menuName = "ScriptableObjects/Item", order = 1)]
public class ItemScriptableObject : ScriptableObject
{
    [SerializeField] private LocalizedString itemName;
    [SerializeField] private LocalizedString itemDescription;
    [SerializeField] private LocalizedString itemFlavorText;
    [SerializeField] private OffsetedIllustration illustration;
    [SerializeField] private Color cardColor = Color.white;
    [SerializeField] private bool isNonTargetable;
    [SerializeField] private List<KeywordScriptableObject> additionalKeywords = new List<KeywordScriptableObject>();
    [SerializeField] private List<KeywordScriptableObject> blacklistKeywords = new List<KeywordScriptableObject>();

    [SerializeReference] public AbstractItemEffect itemEffect;

    public string ItemName => itemName.GetLocalizedString();
    public LocalizedString ItemNameLocalizedString => itemName;
    public string ItemDescription => itemDescription.GetLocalizedString();
    public LocalizedString ItemDescriptionLocalizedString => itemDescription;
    /// <summary>
    /// Flavor text is optional: when unset or empty it returns an empty string without a lookup,
    /// whereas name and description are always looked up.
    /// </summary>
    public string ItemFlavorText => itemFlavorText == null || itemFlavorText.IsEmpty ? "" : itemFlavorText.GetLocalizedString();
    public LocalizedString ItemFlavorTextLocalizedString => itemFlavorText;
    public OffsetedIllustration Illustration => illustration;
    public Color CardColor => cardColor;
    public bool IsNonTargetable => isNonTargetable;

    /// <summary>
    /// Both getters return the serialized list itself, so a caller that changes it alters the
    /// asset's data in memory.
    /// </summary>
    public List<KeywordScriptableObject> GetAdditionalKeywords() => additionalKeywords;
    public List<KeywordScriptableObject> GetBlacklistKeywords() => blacklistKeywords;
}
