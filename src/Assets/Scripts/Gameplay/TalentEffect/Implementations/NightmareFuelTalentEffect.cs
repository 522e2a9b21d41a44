/*
 * At end of turn, damages every other creature on the board that carries tokenToDetect by
 * hpToSteal, and heals the owner by any damage this talent deals to another creature. Delays space
 * the hits out after the attack animation. The heal is done in a separate damage hook that checks
 * whether the damage came from this talent's instance.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

using Cysharp.Threading.Tasks;

public class NightmareFuelTalentEffect : AbstractTalentEffect
{
    public int hpToSteal;
    public VfxDataScriptableObject vfx;
    public TokenScriptableObject tokenToDetect;
    public LocalizedString notificationContent;

    /// <summary>
    /// Gives this handler its place among the end-turn handlers. The base class decides how 1
    /// ranks.
    /// </summary>
    protected override int GetEndTurnPriority()
    {
        return 1;
    }

    protected override async Task OnEndTurn()
    {
        bool hasAppliedDamage = false;

        List<CreatureInstance> creatures = EffectsAPI.GetAllCreaturesOnBoard();
        // The owner is taken out of the list so it never damages itself.
        creatures.Remove(TalentOwner);

        // The first pass only checks whether any target exists, so that the 700 ms wait happens
        // once and only when there is something to hit.
        bool hasIndicator = false;
        // So that the initial attack animation happens first
        foreach (CreatureInstance creature in creatures)
        {
            if (EffectsAPI.HasToken(creature, tokenToDetect))
            {
                hasIndicator = true;
                break;
            }
        }

        if (hasIndicator)
        {
            await UniTask.Delay(700);
        }

        foreach (CreatureInstance creature in creatures)
        {
            if (EffectsAPI.HasToken(creature, tokenToDetect))
            {
                // Each marked creature gets its own 350 ms gap before its hit, so hits land one
                // after another.
                await UniTask.Delay(350);
                await EffectsAPI.DamageCreatureWithoutAttackAnimation(creature, hpToSteal);
                hasAppliedDamage = true;
            }
        }

        if (hasAppliedDamage)
        {
            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }
    }

    protected override async Task OnAfterOtherCreatureGetsDamaged(DamageContext damageContext)
    {
        // Only damage whose source is this talent and that dealt more than 0 heals the owner.
        // Example: a hit that deals 3 heals 3, even if hpToSteal was larger.
        if (damageContext.damageSource == TalentInstance && damageContext.damageValue > 0)
        {
            await UniTask.Delay(300);

            EffectsAPI.PlayVfx(vfx, TalentOwner, damageContext.victim);

            await EffectsAPI.HealCreature(TalentOwner, damageContext.damageValue);
        }
    }
}
