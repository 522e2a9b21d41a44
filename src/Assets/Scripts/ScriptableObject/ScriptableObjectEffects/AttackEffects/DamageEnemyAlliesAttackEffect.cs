/*
 * Extends an attack to the slots beside its target, with optional tokens, self-destruction and a
 * poison condition. OnUseAttack optionally animates first and resolves the main hit through the
 * base attack. It then damages each position allied to the target and applies the owner-side token
 * and death. Enemy-side tokens are added in OnAfterReceivedDamage, once for each uncancelled hit
 * this attack lands.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;
using Cysharp.Threading.Tasks;

public class DamageEnemyAlliesAttackEffect : AbstractAttackEffect, IReceiveDamageTrigger
{
    public enum TargetType
    {
        HitEnemies,
        AttackOwner
    }

    /// <summary>
    /// Priority 0 applies to the before-damage hook, which does nothing here.
    /// </summary>
    int IReceiveDamageTrigger.BeforeReceiveDamagePriority => 0;

    public bool dontDamageMainTarget;
    public int alliesDamage = 1;
    public bool dontHitEmptySlots;
    public bool overrideAlliesDamage;
    public bool onlyIfPoisoned;

    public int tokenAmount = 1;
    public bool inflictTokenToTargets;
    public TargetType targetType;
    public TokenScriptableObject tokenToInflict;

    public bool playStatusAnimationBeforeAttacking;

    public bool dieAfterUsingMove;
    public LocalizedString deathMessage;

    protected override async Task OnUseAttack()
    {
        TokenInstance.TokenSettings tokenSettings = new TokenInstance.TokenSettings();
        tokenSettings.Amount = tokenAmount;

        // Animate and wait before hitting the attack
        if (playStatusAnimationBeforeAttacking)
        {
            await PlayStatusAttackAnimation(playTargetVfx: false);
            await UniTask.Delay(150);
        }

        // Only hit the main target if the creature is not poisoned
        if (onlyIfPoisoned)
        {
            // With no poison token on the owner, only the base hit runs. The method then returns,
            // skipping side damage, the owner-side token and the self-kill.
            if (
                AttackOwner.TokenInstances.FindAll(token => token.TokenData == ConstantsManager.BattleConfig.poisonToken).Count
                < 1
            )
            {
                await base.OnUseAttack();
                return;
            }
        }
        if (!dontDamageMainTarget)
        {
            await base.OnUseAttack();
        }

        var positions = EffectsAPI.GetAlliedPositions(TargetPosition);

        foreach (var position in positions)
        {
            // Each slot takes GetDamage unless overrideAlliesDamage replaces it with alliesDamage.
            int damageToInflict = GetDamage();
            if (overrideAlliesDamage)
            {
                damageToInflict = alliesDamage;
            }
            // Empty slots are still hit unless dontHitEmptySlots is set.
            if (!dontHitEmptySlots || position.GetCreature() != null)
            {
                await DamageSlot(position, damageToInflict);
            }
        }
        if (inflictTokenToTargets && targetType == TargetType.AttackOwner)
        {
            await EffectsAPI.AddToken(AttackOwner, tokenToInflict, tokenSettings);
        }

        if (dieAfterUsingMove)
        {
            // The owner dies only after all hits have landed, and the death message follows.
            await EffectsAPI.InstantKillCreature(AttackOwner);
            await EffectsAPI.ShowDialogueMessage(deathMessage);
        }
    }

    async Task IReceiveDamageTrigger.OnAfterReceivedDamage(DamageContext damageContext)
    {
        if (!inflictTokenToTargets)
            return;
        if (targetType != TargetType.HitEnemies)
            return;
        TokenInstance.TokenSettings tokenSettings = new TokenInstance.TokenSettings();
        tokenSettings.Amount = tokenAmount;
        // Only damage from this attack instance adds the token to the victim.
        if (damageContext.damageSource == this.AttackInstance)
        {
            if (damageContext.HasBeenCancelled)
                return;
            await EffectsAPI.AddToken(damageContext.victim, tokenToInflict, tokenSettings);
        }
    }

    Task IReceiveDamageTrigger.OnBeforeReceivedDamage(DamageContext damageContext)
    {
        return Task.CompletedTask;
    }
}
