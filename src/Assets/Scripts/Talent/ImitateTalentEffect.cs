/*
 * When the owning creature is played, copies the moves of the ally on its left that it does not
 * already have. Each copy is cloned and refreshed for the owner. The copies are then handed to a
 * move-giver token added to the owner, whose GiveMoveTokenEffect holds the list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class ImitateTalentEffect : AbstractTalentEffect
    {
        public LocalizedString notificationContent;

        protected override async Task OnThisCreaturePlayed()
        {
            List<AttackInstance> attackInstancesToAdd = new List<AttackInstance>();

            CreatureInstance allyToTheLeft = EffectsAPI.GetAllyOnTheLeft(TalentOwner);

            // With no ally on the left, nothing happens.
            if(allyToTheLeft == null)
            {
                return;
            }

            List<AttackInstance> moveInstancesFromAllyToTheLeft = allyToTheLeft.AttackInstances;

            foreach (AttackInstance attack in moveInstancesFromAllyToTheLeft)
            {
                // Moves are compared by AttackData, so a move the owner already knows is not
                // copied again.
                bool isFoundInTalentOwner = TalentOwner.AttackInstances.Any(x => x.AttackData == attack.AttackData);

                if (isFoundInTalentOwner == false)
                {
                    AttackInstance clone = attack.Clone();
                    // Refreshing against the owner makes the clone's properties come from the
                    // owner rather than from the ally.
                    clone.RefreshAttackProperties(TalentOwner, true);
                    attackInstancesToAdd.Add(clone);
                }
            }

            // The message depends only on the ally having moves, so it shows even if every move
            // was already known. AddMoveGiverToken then returns without adding a token, because
            // the list is empty.
            if(moveInstancesFromAllyToTheLeft.Count > 0)
            {
                await EffectsAPI.ShowDialogueMessage(notificationContent);
                await AddMoveGiverToken(attackInstancesToAdd);
            }
        }

        private async Task AddMoveGiverToken(List<AttackInstance> copiedAttacks)
        {
            if (copiedAttacks.Count == 0)
                return;

            // Passing null settings leaves the token configuration to AddToken.
            var moveGiverToken = await EffectsAPI.AddToken(TalentOwner, 
                                                           ConstantsManager.BattleConfig.moveGiverToken, 
                                                           null);

            // Reads the first added token as a GiveMoveTokenEffect. If no token was added or the
            // cast fails, the exception is logged and the copied moves are not attached.
            try
            {
                var effect = (GiveMoveTokenEffect)moveGiverToken.TokensAdded[0].TokenEffect;
                // Stores a new list, so later changes to the caller's list do not reach the token.
                effect.AttackInstancesToAdd = new List<AttackInstance>(copiedAttacks);
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"Error adding move giver: {ex}");
            }
        }
    }
