/*
 * Puts the owner to sleep once enough torpidity builds up. Each trigger it listens to runs the
 * same check: token changes, move use, end of turn after the countdown, creature played, and
 * before attacks. The check sums Amount over all of the owner's tokens with this token's data. At
 * amountToTriggerSleep or more, 10 by default, those tokens are removed and the sleep token is
 * added. A message is shown only if sleep is then present.
 */
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

public class TorpidityTokenEFfect : AbstractTokenEffect, IAfterAppliedTokenChangeTrigger, IAfterUseMoveTrigger,
    ICreaturePlayedTrigger, IBeforeAttackTrigger
{
    public UnityEngine.Localization.LocalizedString notificationContent;

    [HideInInspector]
    public bool hasGivenSleepToken;

    [SerializeField] private int amountToTriggerSleep = 10;
    int ICreaturePlayedTrigger.Priority => 0;
    int IBeforeAttackTrigger.Priority => 0;

    public async Task OnAfterAppliedTokenChange(TokenContext tokenContext)
    {
        await CheckIfSleepShouldBeApplied();
    }

    async Task IAfterUseMoveTrigger.OnAfterCreatureUsedMove(CreatureInstance moveUser, AttackInstance move)
    {
        await CheckIfSleepShouldBeApplied();
    }

    protected override async Task OnEndTurnAfterTurnDecrease()
    {
        await CheckIfSleepShouldBeApplied();
    }

    async Task ICreaturePlayedTrigger.OnCreaturePlayed(CreatureInstance creature)
    {
        await CheckIfSleepShouldBeApplied();
    }

    async Task IBeforeAttackTrigger.OnBeforeCreatureAttacks(CreatureInstance creatureThatIsAttacking,
        DamageContext damageContext)
    {
        await CheckIfSleepShouldBeApplied();
    }

    private async Task CheckIfSleepShouldBeApplied()
    {
        // Once the owner no longer holds this instance, the effect stops acting.
        if (!TokenOwner.TokenInstances.Contains(TokenInstance))
            return;

        int tokenCount = TokenOwner.TokenInstances.Where(
            t => t.TokenData == TokenInstance.TokenData).Sum(t => t.Amount);

        if (tokenCount >= amountToTriggerSleep && !hasGivenSleepToken)
        {
            // The flag is set before the first await. The removal and add below raise token-change
            // triggers that call this check again, and the flag stops those calls from repeating
            // the process.
            hasGivenSleepToken = true;


            await EffectsAPI.RemoveTokenScriptableObject(TokenOwner, TokenInstance.TokenData);
            await EffectsAPI.AddToken(TokenOwner, ConstantsManager.BattleConfig.sleepToken);
            // The add may leave no sleep token, so the message depends on one actually being
            // present.
            if (EffectsAPI.HasToken(TokenOwner, ConstantsManager.BattleConfig.sleepToken))
            {
                await EffectsAPI.ShowDialogueMessage(notificationContent);
            }
        }
    }
}
