/*
 * Boosts each other creature adjacent to the owning creature by adding a situational attack token
 * of amount damageBoost to its token list.
 */
using System.Collections.Generic;
using UnityEngine;

public class HelpingHandTalentEffect : AbstractTalentEffect
    {
        public int damageBoost = 1;

        protected override void ModifyOtherCreatureTokens(CreatureInstance creature, ref List<TokenInstance> tokenInstances)
        {
            if (EffectsAPI.AreCreaturesAdjacent(creature, TalentOwner))
            {
                // The token is generated for the neighbouring creature, not for the owner.
                TokenInstance buffToken = EffectsAPI.GenerateSituationalToken(
                    creature,
                    ConstantsManager.BattleConfig.attackToken,
                    damageBoost
                );
                tokenInstances.Add(buffToken);
            }
        }
    }
