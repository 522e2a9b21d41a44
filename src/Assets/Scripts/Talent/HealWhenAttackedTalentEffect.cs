/*
 * After the owning creature takes damage, heals it by healAmount and shows the notification,
 * unless that damage left it at zero health or below.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;
using static EffectsAPI;

  public class HealWhenAttackedTalentEffect : AbstractTalentEffect
    {
        public int healAmount = 2;
        public LocalizedString notificationContent;

        protected override async Task OnAfterThisCreatureGetsDamaged(DamageContext damageContext)
        {
            // If you die you are not able to heal anymore        
            if (TalentOwner.CurrentHealth <= 0)
            {
                return;
            }

            await EffectsAPI.HealCreature(TalentOwner, healAmount);
            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }

    }
