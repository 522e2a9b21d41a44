/*
 * Grants the owner a situational defense token of defenseAmount strength from when it is played
 * until it first uses a move. That first move sets hasUsedMove, which stops the token from being
 * added and queues a one-time notification; playing the creature again clears the flag.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class TailShelterTalentEffect : AbstractTalentEffect
{
    [SerializeField] private bool hasUsedMove = false;
    public LocalizedString notificationContent;
    public int defenseAmount = 2;

    protected override Task OnThisCreaturePlayed()
    {
        hasUsedMove = false;

        return Task.CompletedTask;
    }

    protected override async Task OnAfterThisCreatureUseMove(AttackInstance move)
    {
        if (hasUsedMove)
            return;

        hasUsedMove = true;

        await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent);
    }

    protected override void ModifyThisCreatureTokens(ref System.Collections.Generic.List<TokenInstance> tokenInstances)
    {
        // After the first move this returns early, so the token is not added again until the next
        // play resets the flag.
        if (hasUsedMove)
            return;

        tokenInstances.Add(EffectsAPI.GenerateSituationalToken(TalentOwner, ConstantsManager.BattleConfig.sturdyToken, defenseAmount));
    }
}
