/*
 * When the owner retreats, a temporary copy of it without this talent is placed in the slot it
 * left and a message is shown. The talent is then switched off through a disabler token added to
 * the owner.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class EtherealTalentEffect : AbstractTalentEffect
{
    public LocalizedString notificationContent;

    protected override async Task OnAfterRetreatThisCreature(BattlePosition formerPosition)
    {
        CreatureInstance fakeCreature = EffectsAPI.GenerateTemporaryCreature(TalentOwner);
        // Removing this talent from the copy stops the copy from repeating this effect when it
        // retreats in turn.
        fakeCreature.RemoveTalent(fakeCreature.TalentInstances.Find(t => t.TalentData == TalentInstance.TalentData));

        await TalentOwnerPlayerState.BattleState.BattleManager.PlaceCardToBoard(TalentOwnerPlayerState, fakeCreature, formerPosition.slotId);

        await EffectsAPI.ShowDialogueMessage(notificationContent);

        await DisableTalent();
    }

    protected override int GetAfterRetreatPriority() => 10;

    private async Task DisableTalent()
    {
        // The first token added is told which talent to disable; any failure while doing so is
        // only logged.
        var result = await EffectsAPI.AddToken(TalentOwner, ConstantsManager.BattleConfig.talentDisablerToken, null);
        try
        {
            ((DisableTalentTokenEffect)result.TokensAdded[0].TokenEffect).talentToDisable = TalentInstance;
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Error disabling talent: {e}");
        }
    }
}
