/*
 * When the owning creature is played, damages each of its enemies without an attack animation, one
 * after another, and then shows the notification.
 */
using UnityEngine;
using UnityEngine.Localization;
using Cysharp.Threading.Tasks;
using System.Threading.Tasks;

public class HauntingPresenceTalentEffect : AbstractTalentEffect
    {
        public int damage = 1;
        public LocalizedString notificationContent;

        protected override async Task OnThisCreaturePlayed()
        {
            var talentOwnerEnemies = EffectsAPI.GetCreatureEnemies(TalentOwner);
            // With no enemies there is no delay, no damage and no message.
            if (talentOwnerEnemies.Count == 0)
            {
                return;
            }

            // Wait a bit before the damage
            await UniTask.Delay(100);
            
            foreach (var enemy in talentOwnerEnemies)
            {
                // Each hit is awaited before the next enemy is damaged.
                await EffectsAPI.DamageCreatureWithoutAttackAnimation(enemy, damage);
            }
            
            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }
    }
