/*
 * Gives the owning creature a random new move or ability as a mutation. Depending on
 * mutationTrigger, this happens either at battle start or when a fish food item is used on it: in
 * battle, outside battle, or as its taming item. GainMutation picks an ability or a move with a
 * coin flip, and uses a seeded generator for enemies so their result is reproducible. It stops
 * once the owner already holds the configured maximum of move and ability mutations. Player-owned
 * creatures get dialogue messages; enemies change silently.
 */
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;
using static EffectsAPI;

public class GainMutationsTalentEffect : AbstractTalentEffect
    {
        /// <summary>
        /// Serialized by Unity. It is incremented at every battle start before any trigger check,
        /// so it counts battles even when mutationTrigger is OnUseItem.
        /// </summary>
        [SerializeField]
        private int battlesElapsed = 0;

        public bool GainMutationEveryOtherBattle = true;
        public MutationTrigger mutationTrigger;

        public LocalizedString notificationContent;

        protected override async Task OnBattleStart(BattleState battleState)
        {
            battlesElapsed++;

            // With every-other-battle on, odd counts return early: battles 1, 3 and 5 are skipped,
            // while battles 2, 4 and 6 go on to the trigger check.
            if (GainMutationEveryOtherBattle == true && battlesElapsed % 2 == 1)
            {
                return;
            }

            if (mutationTrigger != MutationTrigger.OnBattleStart)
            {
                return;
            }

            await GainMutation();
        }

        /// <summary>
        /// Only food items whose alimentation type is Fish qualify. A null item, a non-food item or
        /// any other food type returns false.
        /// </summary>
        private bool IsCorrectItem(ItemInstance item)
        {
            if (item == null)
                return false;

            if (item.ItemEffect is FoodItemEffect foodItem)
            {
                if (foodItem.alimentationType == Alimentation.Type.Fish)
                    return true;
            }

            return false;
        }

        protected override async Task OnAfterItemUsedOnThisCreature(ItemInstance itemUsed)
        {
            if (mutationTrigger != MutationTrigger.OnUseItem)
            {
                return;
            }

            if (IsCorrectItem(itemUsed)) 
            {
                await GainMutation();
            }
        }

        /// <summary>
        /// Reuses the in-battle handler, so the same trigger and fish checks apply outside battle.
        /// </summary>
        protected override async Task OnAfterItemUsedOnThisCreatureOutsideOfBattle(ItemInstance itemUsed)
        {
            await OnAfterItemUsedOnThisCreature(itemUsed);
        }

        protected override async Task OnTameThisCreature(TameContext tameContext)
        {
            if (mutationTrigger != MutationTrigger.OnUseItem)
            {
                return;
            }

            // A null result here is handled by IsCorrectItem, which treats it as not qualifying.
            ItemInstance itemUsed = tameContext.TryGetTamingItem();

            if (IsCorrectItem(itemUsed))
            {
                await GainMutation();
            }
        }

        private async Task GainMutation()
        {
            // Player creatures keep this RandomManager roll. The generator built with null is
            // passed to the pickers as is unless the enemy branch below replaces it.
            float chanceForExperiment = RandomManager.RandomFloat(0f,1f);
            SeededNumberGenerator seedNumGenerator = new(null);

            // If the creature that owns the talent is an enemy then...
            if (TalentOwnerPlayerState == null)
            {
                // We create a seed to help determine which mutation to gain. We want this to be deterministic
                seedNumGenerator = new SeededNumberGenerator(DiaryProgressionManager.Instance.RunSeed + DiaryProgressionManager.Instance.currentEncounterIndex.ToString() + TalentOwner.TalentInstances.Count.ToString() + TalentOwner.AttackInstances.Count.ToString() + TalentOwner.UniqueId);
                // We now get a deterministic random float for when determine whether to get a move or an ability
                chanceForExperiment = seedNumGenerator.GetRandomFloat(0f, 1f);
            }

            // Only move and ability mutations count toward the cap; other mutation types are
            // ignored. Example: with a cap of 3, two AttackMutations plus one TalentMutation give
            // a count of 3, and nothing is gained.
            int numberOfExperimentsTheCreatureHaveReceived = TalentOwner.Mutations.Count(x => x is AttackMutation || x is TalentMutation);
            if(numberOfExperimentsTheCreatureHaveReceived >= ConstantsManager.BattleConfig.maxMutationsForAbilitiesThatGiveMutations)
            {
                // Only player creatures are told the cap was reached; enemies return silently.
                if (TalentOwnerPlayerState != null)
                {
                    await EffectsAPI.ShowDialogueMessage(ConstantsManager.BattleConfig.cantGetMoreMutationsTalentMessage);
                }
                return;
            }

            // A roll above 0.5 gives an ability, and 0.5 or below gives a move. The ability pool
            // is limited by the owner's DangerLevel.
            if (chanceForExperiment > 0.5f)
            {
                // Obtain an ability
                TalentScriptableObject chosenTalent = DiaryEventAPI.GetRandomTalent(seedNumGenerator, TalentOwner.TalentInstances.ConvertAll(x => x.TalentData), TalentOwner.DangerLevel);
                
                // When no talent is available, no mutation is added and no message is shown.
                if(chosenTalent == null)
                {
                    return;
                }

                TalentMutation talentMutation = new TalentMutation(TalentOwner, chosenTalent);
                TalentOwner.Mutations.Add(talentMutation);

                // Fills the ability variable so the closing message names the new ability; the
                // move branch sets the same variable to the move name.
                SetLocalizedStringVariable(notificationContent, "ability", chosenTalent.TalentName);
            }   
            else
            {
                // Obtain a move
                int maxMoveDangerLevel = 0;
                // The move pool's danger limit is the highest dangerLevel among the owner's
                // current moves, starting from 0. Example: moves at levels 1, 3 and 2 give a limit
                // of 3.
                foreach (AttackInstance moveInstance in TalentOwner.AttackInstances)
                {
                    if(maxMoveDangerLevel < moveInstance.AttackData.dangerLevel)
                    {
                        maxMoveDangerLevel = moveInstance.AttackData.dangerLevel;
                    }
                }

                // Obtain a move
                AttackScriptableObject chosenMove = DiaryEventAPI.GetRandomMove(seedNumGenerator, TalentOwner.AttackInstances.ConvertAll(x => x.AttackData), maxMoveDangerLevel);

                // When no move qualifies, the method returns without a mutation or a message.
                if(chosenMove == null)
                {
                    return;
                }

                AttackMutation moveMutation = new AttackMutation(TalentOwner, chosenMove);
                TalentOwner.Mutations.Add(moveMutation);

                SetLocalizedStringVariable(notificationContent, "ability", chosenMove.AttackName);
            }

            if (TalentOwnerPlayerState != null)
            {
                await EffectsAPI.ShowDialogueMessage(notificationContent);
            }

        }

        /// <summary>
        /// Chooses which hook may call GainMutation. OnBattleStart ignores item use, and OnUseItem
        /// ignores battle start.
        /// </summary>
        public enum MutationTrigger
        {
            OnBattleStart,
            OnUseItem
        }
    }
