/*
 * Either fully heals the owner and stops, or runs the damaging attack when damage is above zero
 * (the status animation otherwise). In the second case it then heals the owner and its allies by
 * fixed amounts and can give the owner a token.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

public class HealAttackEffect : AbstractAttackEffect
{
    public int selfHealAmount = 1;
    public bool fullHealSelf = false;
    
    public int alliesHealAmount = 0;
    
    public bool applyTokenToSelf;
    public TokenScriptableObject token;
    public bool limitedNumberOfTurns;

    public VfxDataScriptableObject vfx;
    public int numberOfTurns;
    protected override async Task OnUseAttack()
    {
        if (fullHealSelf)
        {
            await PlayStatusAttackAnimation(true);
            // Heals by the missing health, e.g. 7 of 10 heals 3; the vfx, the ally heals and the
            // token are all skipped in this mode.
            await EffectsAPI.HealCreature(AttackOwner, AttackOwner.MaxHealth - AttackOwner.CurrentHealth);
            return;
        }
        
        if (GetDamage() > 0)
        {
            await base.OnUseAttack();
        }
        else
        {
            await PlayStatusAttackAnimation(true);
        }

        EffectsAPI.PlayVfx(vfx, AttackOwner, Target);
        
        // Each heal step is skipped when its amount is zero or less.
        if (selfHealAmount > 0)
        {
            await EffectsAPI.HealCreature(AttackOwner, selfHealAmount);
        }

        if (alliesHealAmount > 0)
        {
            var potentialAllies = EffectsAPI.GetCreatureAllies(AttackOwner);
            foreach (var ally in potentialAllies)
            {
                await EffectsAPI.HealCreature(ally, alliesHealAmount);
            }
        }

        // Amount is never set here; only the turn limit is added when limitedNumberOfTurns is
        // true.
        var settings = new TokenInstance.TokenSettings();
        
        if (limitedNumberOfTurns)
        {
            settings.NumberOfTurnsLeft = numberOfTurns;
        }

        if (applyTokenToSelf)
        {
            await EffectsAPI.AddToken(AttackOwner, token, settings);
        }
    }

}
