/*
 * When the owner retreats, copies each of its visible, non-situational positive tokens to every
 * ally, then shows one notification. It does nothing when there are no such tokens or no allies.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class TransmissionTalentEffect : AbstractTalentEffect
{
    public LocalizedString notificationContent;

    protected override async Task OnBeforeRetreatThisCreature()
    {
        var talentOwnerPositiveTokens = TalentOwner.TokenInstances.FindAll(token => !token.IsSituational && !token.IsInvisible && token.TokenData.TokenType == TokenScriptableObject.TokenTypeEnum.Positive);


        if (talentOwnerPositiveTokens.Count == 0)
        {
            return;
        }

        var allies = EffectsAPI.GetCreatureAllies(TalentOwner);

        if (allies.Count == 0)
            return;

        foreach (var ally in allies)
        {
            // Each add receives its own Clone() of the source token's settings rather than the
            // owner's settings object.
            foreach (var positiveToken in talentOwnerPositiveTokens)
                await EffectsAPI.AddToken(ally, positiveToken.TokenData, positiveToken.Settings.Clone());
        }

        await EffectsAPI.ShowDialogueMessage(notificationContent);
    }

    protected override int GetBeforeRetreatPriority()
    {
        return -1;
    }
}
