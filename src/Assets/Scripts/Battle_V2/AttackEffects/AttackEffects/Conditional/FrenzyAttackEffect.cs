using System.Threading.Tasks;
using UnityEngine;

public class FrenzyAttackEffect : AbstractAttackEffect
{
    private bool continueAttacking;
    
    protected override async Task OnUseAttack()
    {
        do //we attack until the enemy creature is dead, we kill it and we play another turn and attack again
        {
            continueAttacking = false;
            var position = TargetPosition;
            
            if(position.GetCreature()?.CurrentHealth <= 0)
            {
                position = BattleState.GetClosestPositionThatHasACreature(position);
                if (position == null) break;
                position.isPlayer1 = AttackOwner.IsPlayer2Creature; //we make sure that we're trying to attack an enemy
            }
            
            var context = await DamageSlot(position, GetDamage());
            
            if (context.victim != null)
            {
                if (context.VictimWasKilled || context.victim.CurrentHealth <= 0)
                {
                    continueAttacking = true;
                }
            }
        } while (continueAttacking);
    }
}
