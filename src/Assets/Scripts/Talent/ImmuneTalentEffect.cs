/*
 * Makes the owning creature take no damage and hold no tokens. Incoming damage is set to 0, any
 * token gain is cancelled without a message, and its computed token list is cleared.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using static EffectsAPI;

public class ImmuneTalentEffect : AbstractTalentEffect
    {
        protected override Task OnBeforeThisCreatureGetsDamaged(DamageContext damageContext)
        {
            damageContext.damageValue = 0;
            return Task.CompletedTask;
        }

        protected override void ModifyThisCreatureTokens(ref List<TokenInstance> tokenInstances)
        {
            tokenInstances.Clear();
        }

        protected override Task OnBeforeThisCreatureGainsToken(TokenContext tokenContext, TokenInstance gainedToken)
        {
            tokenContext.HasBeenCancelled = true;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Uses the same -10 priority as FortitudeTalentEffect and ImmuneToTokenTalentEffect.
        /// </summary>
        protected override int GetTokenModifierPriority()
        {
            return -10;
        }
    }
