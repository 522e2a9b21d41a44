/*
 * Applies a food-like item to a creature. If the creature's diet is compatible with
 * alimentationType, the creature is healed. Otherwise it takes damage, unless that would kill the
 * last player creature outside of battle. The hover text previews whichever outcome applies.
 */
using System.Threading.Tasks;
using UnityEngine;

public class BloodItemEffect : AbstractItemEffect
{
    public int healAmount;
    public int damageAmount;
    public Alimentation.Type alimentationType;

    protected override async Task<bool> OnUseItem()
    {
        // Only a Compatible result heals; every other compatibility result falls through to the
        // damage branch.
        if (Alimentation.GetFoodCompatibility(Target, alimentationType) == Alimentation.FoodCompatibility.Compatible)
        {
            await HealTarget(healAmount);
            return true;
        }
        else
        {
            if(IsDamageGoingToKillLastPlayerCreatureOutsideOfBattle(Target, damageAmount))
            {
                Debug.Log("Can't kill the last player creature outside of battle!");
                SoundsManager.PlaySound(SoundsManager.SoundsHolder.wrongAction);
                // Returning false reports the use as failed after the error sound, and no damage
                // is dealt.
                return false;
            }
            await EffectsAPI.DamageCreatureWithoutAttackAnimation(Target, damageAmount);
        }

        return true;
    }

    public override string GetArrowTextCreatureHover(CreatureInstance hoveredCreature)
    {
        string text = "";
        if (Alimentation.GetFoodCompatibility(hoveredCreature, alimentationType) == Alimentation.FoodCompatibility.Compatible)
        {
            text += $"\n+{healAmount} <sprite name=hp>";
        }
        else
        {
            text += $"\n<color=red>-{damageAmount} <sprite name=hp></color>";
        }

        return text;
    }
    
    /// <summary>
    /// True only outside battle, when this creature is the sole player creature and the damage is
    /// at least its current health; e.g. 3 damage on the only creature at 3 HP returns true.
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
