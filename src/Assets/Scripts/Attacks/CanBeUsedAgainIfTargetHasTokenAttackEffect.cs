/*
 * Damages or animates according to the move type, optionally puts a token on the target, and then
 * refunds one use when the target carries the checked token. It also refunds one use when this
 * attack kills a creature carrying that token.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class CanBeUsedAgainIfTargetHasTokenAttackEffect : AbstractAttackEffect, IBeforeAttackTrigger
{
    public TokenScriptableObject targetTokenToCheck;
    public bool applyToken;
    public TokenScriptableObject tokenToApply;
    private bool limitedTurns;
    public int numberOfTurns = 1;
    public int amount = 1;

    public LocalizedString notificationContent;

    protected override async Task OnUseAttack()
    {
        // Damage target
        if (AttackInstance.MoveType == AttackScriptableObject.AttackType.Normal)
        {
            await base.OnUseAttack();
        }
        else if (AttackInstance.MoveType == AttackScriptableObject.AttackType.Status)
        {
            await PlayStatusAttackAnimation();
        }

        // Apply tokens
        if (applyToken)
        {
            TokenInstance.TokenSettings tokenSettings = new TokenInstance.TokenSettings();
            tokenSettings.Amount = amount;

            // When limitedTurns is false, NumberOfTurnsLeft keeps its default.
            if (limitedTurns)
            {
                tokenSettings.NumberOfTurnsLeft = numberOfTurns;
            }

            await EffectsAPI.AddToken(Target, tokenToApply, tokenSettings);
        }

        // Instance can be used again
        if (Target != null && EffectsAPI.HasToken(Target, targetTokenToCheck))
        {
            // One extra use offsets the one UseAttack spent: 2 uses left drop to 1 and come back
            // to 2.
            AttackInstance.CurrentNumberOfUses += 1;
        }
    }

    protected override Task OnThisCreatureKilledTarget(CreatureInstance killedCreature, DamageContext damageContext)
    {
        // Kills by other sources are ignored.
        if (damageContext.damageSource != AttackInstance) return Task.CompletedTask;
        if (EffectsAPI.HasToken(killedCreature, targetTokenToCheck))
        {
            AttackInstance.CurrentNumberOfUses += 1;
        }

        return Task.CompletedTask;
    }
}
