/*
 * Gives every ally of the owning creature the configured token, both when the owner is played and
 * just before it retreats, then shows one notification. The two hooks build the same settings and
 * run the same loop.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;
using static EffectsAPI;

public class GalvanizingTalentEffect : AbstractTalentEffect
    {
        public int tokenAmount = 1;
        public LocalizedString notificationText;
        public TokenScriptableObject token;
        public bool limitedNumberOfTurns;
        public int numberOfTurns;
        public LocalizedString notificationContent;

        protected override async Task OnBeforeRetreatThisCreature()
        {
            // Get allies
            List<CreatureInstance> listOfCreatureInstance = EffectsAPI.GetCreatureAllies(TalentOwner);
            // One settings object is shared by every AddToken call in the loop.
            TokenInstance.TokenSettings tokenSettings = new TokenInstance.TokenSettings();
            tokenSettings.NumberOfTurnsLeft = numberOfTurns;
            tokenSettings.Amount = tokenAmount;
            
            // With no allies, nothing is added and no message appears.
            if (listOfCreatureInstance.Count > 0)
            {
                // Each AddToken is awaited before the next ally is handled, so the single message
                // comes only after all allies have their token.
                foreach (CreatureInstance creature in listOfCreatureInstance)
                {
                    await EffectsAPI.AddToken(creature, token, tokenSettings);
                }

                await EffectsAPI.ShowDialogueMessage(notificationContent);
            }
        }

        /// <summary>
        /// Runs the same sequence as the retreat hook, this time when the owner enters play.
        /// </summary>
        protected override async Task OnThisCreaturePlayed()
        {
            // Get allies
            List<CreatureInstance> listOfCreatureInstance = EffectsAPI.GetCreatureAllies(TalentOwner);
            TokenInstance.TokenSettings tokenSettings = new TokenInstance.TokenSettings();
            tokenSettings.NumberOfTurnsLeft = numberOfTurns;
            tokenSettings.Amount = tokenAmount;

            if (listOfCreatureInstance.Count > 0)
            {
                foreach (CreatureInstance creature in listOfCreatureInstance)
                {
                    await EffectsAPI.AddToken(creature, token, tokenSettings);
                }

                await EffectsAPI.ShowDialogueMessage(notificationContent);
            }
        }
    }
