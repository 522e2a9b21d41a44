/*
 * Deals a fixed amount of damage to the target without an attack animation, refusing when that
 * would kill the last player creature outside of battle.
 */
using System.Threading.Tasks;
using UnityEngine;

public class DealDamageItemEffect : AbstractItemEffect
{
    public int DamageAmount = 1;
    
    protected override async Task<bool> OnUseItem()
    {
        // This resolves to this class's own static check, which EmptySyringeItemEffect also calls.
        if(IsDamageGoingToKillLastPlayerCreatureOutsideOfBattle(Target, DamageAmount))
        {
            Debug.Log("Can't kill the last player creature outside of battle!");
            SoundsManager.PlaySound(SoundsManager.SoundsHolder.wrongAction);
            return false; // don't allow to damage the creature if it's the last player creature
        }
        await EffectsAPI.DamageCreatureWithoutAttackAnimation(Target, DamageAmount);

        return true;
    }

    public override string GetArrowTextCreatureHover(CreatureInstance hoveredCreature)
    {
        // A zero amount gives no preview; otherwise e.g. 2 gives a red "-2" with the hp sprite on
        // a new line.
        return DamageAmount == 0 ? "" : $"\n<color=red>-{DamageAmount} <sprite name=hp></color>";
    }
    
    /// <summary>
    /// Outside battle means the BattleManager chain resolves to null, and damage exactly equal to
    /// current health already counts as lethal.
    /// </summary>
    public static bool IsDamageGoingToKillLastPlayerCreatureOutsideOfBattle(CreatureInstance creature, int damageAmount)
    {
        // check if it's a last player creature outside of battle
        if(creature.CurrentPlayerState?.BattleState?.BattleManager == null 
            && RunManager.Instance != null 
            && RunManager.Instance.PlayerCreatures.Count <= 1 
            && RunManager.Instance.PlayerCreatures.Contains(creature)
            && damageAmount >= creature.CurrentHealth
        )
            return true;
        
        return false;
    }
}
