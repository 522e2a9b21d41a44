/*
 * Cancels attacks aimed at the owning creature when their damage is at or below minimumDamage.
 * Example: with minimumDamage 1, attacks of 0 or 1 are cancelled and an attack of 2 goes through.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;
using static EffectsAPI;

public class GiganticTalentEffect : AbstractTalentEffect
    {
        public int minimumDamage = 1;
        public LocalizedString notificationContent;

        protected override Task OnBeforeOtherCreatureAttacks(CreatureInstance creatureThatIsAttacking, DamageContext damageContext)
        {
            if (damageContext.victim == TalentOwner && damageContext.damageValue <= minimumDamage)
            {
                // The cancel is credited to this talent instance.
                damageContext.CancelDamage(TalentInstance);
            }

            return Task.CompletedTask;
        }
    }
