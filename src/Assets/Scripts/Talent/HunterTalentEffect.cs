/*
 * Each time the owning creature kills a target, adds the configured meat item through EffectsAPI
 * and waits for that to finish.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;
using static EffectsAPI;

public class HunterTalentEffect : AbstractTalentEffect
    {
        public ItemScriptableObject meat;
        public LocalizedString notificationContent;

        protected override async Task OnThisCreatureKilledTarget(CreatureInstance killedCreature, DamageContext damageContext)
        {
            await EffectsAPI.AddItem(meat);
        }
    }
