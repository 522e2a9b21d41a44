/*
 * Gives the owning creature a situational attack token whose amount equals the number of poisoned
 * creatures on the board. OnUpdate recounts them and stores the result in poisonedCreatures.
 * ModifyThisCreatureTokens then reads that count, so the bonus follows whatever the last update
 * found.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Localization;

public class FumeSnifferTalentEffect : AbstractTalentEffect
    {
        public LocalizedString notificationContent;
        /// <summary>
        /// Reset to 0 at the start of every OnUpdate, so counts never carry over between updates.
        /// </summary>
        private int poisonedCreatures = 0;

        protected override Task OnUpdate()
        {
            List<CreatureInstance> allCreaturesOnBoard = EffectsAPI.GetAllCreaturesOnBoard();
            List<TokenInstance> _listOftokenToAddToTalentOwner = new();
            poisonedCreatures = 0;

            // Every creature returned by GetAllCreaturesOnBoard is checked, and one with several
            // poison tokens still counts once. Example: three poisoned creatures give an attack
            // token of amount 3.
            foreach (CreatureInstance creature in allCreaturesOnBoard)
            {
                // Search if this creature has poison
                if(creature.TokenInstances.FindAll(token => token.TokenData == ConstantsManager.BattleConfig.poisonToken).Count > 0)
                {
                    poisonedCreatures++;
                }
            }

            return base.OnUpdate();
        }

        protected override void ModifyThisCreatureTokens(ref List<TokenInstance> tokenInstances)
        {
            if (poisonedCreatures > 0)
            {
                TokenInstance attackToken = EffectsAPI.GenerateSituationalToken(TalentOwner, ConstantsManager.BattleConfig.attackToken, poisonedCreatures);
                tokenInstances.Add(attackToken);
            }
        }

    }
