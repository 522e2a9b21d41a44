/*
 * Just before the owning creature dies, heals each of its allies by healAmount. The notification
 * is queued to appear after the current attack sequence.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;
using Cysharp.Threading.Tasks;

public class HealAlliesOnDeathTalentEffect : AbstractTalentEffect
    {
        public int healAmount;
        public LocalizedString notificationContent;

        protected override async Task OnBeforeThisCreatureDies(DamageContext coupDeGrace)
        {
            // Do not show any message if there are no creatures to heal
            if(EffectsAPI.GetCreatureAllies(TalentOwner).Count == 0)
            {
                return;
            }

            foreach (CreatureInstance ally in EffectsAPI.GetCreatureAllies(TalentOwner))
            {
                // Null entries in the ally list are skipped.
                if (ally != null)
                {
                    await EffectsAPI.HealCreature(ally, healAmount);
                    // Queued inside the loop, so one message is queued per healed ally.
                    await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent, true);
                }
            }
        }
    }
