/*
 * A Unity asset describing one talent: localized name and description, a non-negative selection
 * weight, a danger level, a Normal or Curse category, an effect object serialized by reference,
 * and two keyword lists. All values are set in the Inspector and read through properties and
 * getters.
 */
using System.Collections.Generic;
using AYellowpaper.SerializedCollections;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(
    fileName = "Talent",
    menuName = "ScriptableObjects/Talent",
    order = 1)]
public class TalentScriptableObject : ScriptableObject
{
    [SerializeField] private LocalizedString talentName;
    [SerializeField] private LocalizedString talentDescription;
    /// <summary>
    /// The Min attribute keeps the Inspector value at zero or above.
    /// </summary>
    [Min(0)] public float randomnessWeight = 1;

    /// <summary>
    /// A null LocalizedString or a null lookup result both give an empty string.
    /// </summary>
    public string TalentName => talentName?.GetLocalizedString() ?? "";
    /// <summary>
    /// This has no null guard, so an unassigned reference throws.
    /// </summary>
    public string TalentDescription => talentDescription.GetLocalizedString();

    public LocalizedString TalentDescriptionLocalizedString => talentDescription;
    
    public int dangerLevel = 0;
    [SerializeField] private TalentType talentCategory;

    public TalentType TalentCategory => talentCategory;

    [SerializeReference] public AbstractTalentEffect talentEffect;

    [SerializeField] private List<KeywordScriptableObject> additionalKeywords = new();
    [SerializeField] private List<KeywordScriptableObject> blacklistKeywords = new();

    /// <summary>
    /// Both getters return the asset's own list, so changes made by a caller alter the asset's
    /// data.
    /// </summary>
    public List<KeywordScriptableObject> GetAdditionalKeywords()
    {
        return additionalKeywords;
    }
    public List<KeywordScriptableObject> GetBlacklistKeywords()
    {
        return blacklistKeywords;
    }
    public enum TalentType
    {
        Normal,
        Curse
    }
}
