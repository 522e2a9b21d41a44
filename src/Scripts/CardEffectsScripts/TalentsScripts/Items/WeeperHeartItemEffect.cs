/*
 * Heart item that fully restores a creature: it heals the missing health, refills limited-use
 * attacks, removes every negative token, and shows a message naming the weeper. Without a battle
 * manager it only plays the heal effect and sets health to max.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

namespace CardEffectsScripts.TalentsScripts.Items
{
    public class WeeperHeartItemEffect : AbstractItemEffect
    {

        public LocalizedString notificationContent;
        
        [HideInInspector]
        public string weeperName;

        protected override async Task<bool> OnUseItem()
        {
            if (_BattleManager == null) // User as replay
            {
                EffectsAPI.PlayVfx(ConstantsManager.VfxIndex.healVfx, Target);
                Target.CurrentHealth = Target.MaxHealth;
                return true;
            }
            
            await EffectsAPI.HealCreature(Target, Target.MaxHealth - Target.CurrentHealth);
            
            // Refresh all limited uses
            foreach (AttackInstance attack in Target.AttackInstances)
            {
                if (attack.IsLimitedUse && attack.CurrentNumberOfUses < attack.MaxNumberOfUses)
                {
                    attack.CurrentNumberOfUses = attack.MaxNumberOfUses;
                }
            }
            
            // Remove all negative tokens
            var tokens = Target.TokenInstances.FindAll(token =>
                token.TokenType == TokenScriptableObject.TokenTypeEnum.Negative);

            foreach (TokenInstance token in tokens)
            {
                await EffectsAPI.RemoveTokenScriptableObject(Target, token.TokenData);
            }

            
            // The name variable is set only when a name was stored by the corpse item.
            if (weeperName != "") EffectsAPI.SetLocalizedStringVariable(notificationContent, "creature_name", weeperName);
            await EffectsAPI.ShowDialogueMessage(notificationContent);
            return true;
        }
    }
}
