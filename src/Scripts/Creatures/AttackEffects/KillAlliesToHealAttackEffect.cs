/*
 * Kills every ally of the attack owner and heals the owner by the combined health those allies
 * had. With no allies, only the status animation plays.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class KillAlliesToHealAttackEffect : AbstractAttackEffect
{
    protected override async Task OnUseAttack()
    {
        await PlayStatusAttackAnimation(true);
        int amountToSelfHeal = 0;
       List<CreatureInstance> creatureAllies = EffectsAPI.GetCreatureAllies(AttackOwner);
       if (creatureAllies.Count == 0)
       {
           return;
       }
       foreach (CreatureInstance creature in creatureAllies)
       {
           // Health is read before the kill, so allies at 3 and 5 HP heal the owner for 8.
           amountToSelfHeal += creature.CurrentHealth;
           await EffectsAPI.InstantKillCreature(creature);
       }

       // A total of 0 skips the heal call entirely.
       if (amountToSelfHeal > 0)
       {
           await EffectsAPI.HealCreature(AttackOwner, amountToSelfHeal);
       }
    }
}
