/*
 * Makes the owning creature immune to each token type in ignoredTokens, matched by TokenData.
 * Matching tokens are removed from its computed token list. Gaining one is cancelled after the
 * shared immunity message names the token. Other tokens are unaffected.
 */
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using UnityEngine;
using static EffectsAPI;

public class ImmuneToTokenTalentEffect : AbstractTalentEffect
    {
        /// <summary>
        /// Empty by default, in which case nothing is blocked.
        /// </summary>
        public List<TokenScriptableObject> ignoredTokens = new List<TokenScriptableObject>();

        protected override void ModifyThisCreatureTokens(ref List<TokenInstance> tokenInstances)
        {
            foreach (TokenScriptableObject token in ignoredTokens)
            {
                // Remove tokens
                tokenInstances.RemoveAll(t => t.TokenData == token);
            }
        }

        protected override async Task OnBeforeThisCreatureGainsToken(TokenContext tokenContext, TokenInstance gainedToken)
        {
            if ( IsBannedToken(gainedToken))
            {
                // token_name becomes the token's name followed by its icon string. It is set on
                // the shared message before the message is shown.
                SetLocalizedStringVariable(ConstantsManager.BattleConfig.immuneToTokenMessage, "token_name", gainedToken.TokenName + " " + gainedToken.TokenData.TokenStringIcon.GetLocalizedString());
                await EffectsAPI.ShowDialogueMessage(ConstantsManager.BattleConfig.immuneToTokenMessage);
                tokenContext.HasBeenCancelled = true;
            }
        }

        /// <summary>
        /// Linear scan over ignoredTokens; returns true on the first match and false for an empty
        /// list.
        /// </summary>
        private bool IsBannedToken(TokenInstance tokenToCheck)
        {
            foreach (TokenScriptableObject token in ignoredTokens)
            {
                // Prevent the gain of banned tokens
                if (tokenToCheck.TokenData == token)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same -10 priority as the other immunity effects.
        /// </summary>
        protected override int GetTokenModifierPriority()
        {
            return -10;
        }
    }
