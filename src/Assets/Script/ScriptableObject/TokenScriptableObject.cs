/*
 * A Unity asset that defines one token type: its illustration, a VFX asset for when it is
 * received, localized name, icon string and description, a Positive/Negative/Neutral type,
 * stacking, grouping, visibility, retreat and turn-limit settings, and an effect object. Fields
 * are set in the Inspector and exposed through read-only properties. Only TokenDescription
 * computes anything: it composes the localized text at read time and also reads a shared battle
 * config.
 */
using System;
using AYellowpaper.SerializedCollections;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(
    fileName = "Token",
    menuName = "ScriptableObjects/Token",
    order = 1)]
public class TokenScriptableObject : ScriptableObject
{
    /// <summary>
    /// Static, so Unity does not serialize it and it is the same for every token asset.
    /// </summary>
    public static readonly int MaxStack = 99;
    public Sprite illustration;
    [SerializeField] private VfxDataScriptableObject vfxOnReceiveToken;

    
    [SerializeField] private LocalizedString tokenName;
    [SerializeField] private LocalizedString tokenStringIcon;
    [SerializeField] private LocalizedString tokenDescription;
    [SerializeField] private TokenTypeEnum tokenType;

    [SerializeField] private bool isStackable = true;

    [SerializeField] private bool dontGroupTokensTogether;
    [SerializeField] private bool isInvisible = false;

    public VfxDataScriptableObject VfxOnReceiveToken => vfxOnReceiveToken;

    public LocalizedString TokenName => tokenName;

    public LocalizedString TokenStringIcon => tokenStringIcon;
    
    public string TokenDescription
    {
        get
        {
            try
            {
                // An unset description returns an empty string before any localization lookup is
                // attempted.
                if (tokenDescription.IsEmpty)
                {
                    return "";
                }
                
                var text = tokenDescription.GetLocalizedString();

                // Non-stackable tokens get the battle config's localized notice appended after a
                // space, e.g. "Burns the target." becomes "Burns the target. <notice>".
                if (!IsStackable)
                {
                    text += " " + ConstantsManager.BattleConfig.tokenCantBeStacked.GetLocalizedString();
                }
                
                return text;
            }
            catch (Exception e)
            {
                // Any failure while building the text is logged and turned into an empty string,
                // so reading the property never throws.
                Debug.LogError("Error while getting token description: " + e.Message);
                return "";
            }
        }
    }

    public TokenTypeEnum TokenType => tokenType;

    public bool IsStackable => isStackable;

    [SerializeField] private bool stayAfterRetreat;
    [SerializeField] private bool hasLimitedNumberOfTurns;
    [SerializeField] private int defaultNumberOfTurns = 1;
    public bool DontGroupTokensTogether => dontGroupTokensTogether;
    public bool IsInvisible => isInvisible;

    public bool StayAfterRetreat => stayAfterRetreat;

    public bool HasLimitedNumberOfTurns => hasLimitedNumberOfTurns;

    public int DefaultNumberOfTurns => defaultNumberOfTurns;

    /// <summary>
    /// SerializeReference lets this field store and serialize an instance of any concrete subclass
    /// of AbstractTokenEffect.
    /// </summary>
    [SerializeReference]
    public AbstractTokenEffect tokenEffect;

    public enum TokenTypeEnum
    {
        Positive,
        Negative,
        Neutral
    }
}
