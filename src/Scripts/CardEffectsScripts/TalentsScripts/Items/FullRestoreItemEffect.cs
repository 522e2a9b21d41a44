/*
 * Item effect that fully heals the target. Without a battle manager it sets health straight to
 * max; otherwise it heals by the missing amount through the normal heal path. The hover text is
 * always "All".
 */
using System.Threading.Tasks;
using UnityEngine;

namespace CardEffectsScripts.TalentsScripts.Items
{
    public class FullRestoreItemEffect : AbstractItemEffect
    {
        public int DamageAmount = 1;

        protected override async Task<bool> OnUseItem()
        {
            if (_BattleManager == null) // User as replay
            {
                Target.CurrentHealth = Target.MaxHealth;
                return true;
            }

            await HealTarget(Target.MaxHealth - Target.CurrentHealth);

            return true;
        }

        public override string GetArrowTextCreatureHover(CreatureInstance hoveredCreature)
        {
            return $"\nAll <sprite name=hp>";
        }
    }
}
