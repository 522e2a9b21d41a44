/*
 * Corpse item tied to a dead creature. Using it shows a message and gives the holder a heart item
 * labelled with the creature's name. At each end of turn a countdown runs, and when it reaches
 * zero the creature is revived onto the item holder's side and the corpse is removed.
 * InitializeCorpse must be called first to set the creature and the countdown. The stored creature
 * is re-fetched by unique id at each end of turn and on undo and redo.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DisplayScripts;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Localization;

namespace CardEffectsScripts.TalentsScripts.Items
{
    public class WeeperCorpseItemEffect : AbstractItemEffect, IEndTurnTrigger, IUndoTrigger
    {
        public ItemScriptableObject weeperHeart;

        [SerializeField] [HideInInspector] public CreatureInstance deadCreature;

        [SerializeField] [HideInInspector] private int turnsLeft;

        public LocalizedString notificationContent;

        public LocalizedString reviveMessage;

        public int numberOfTurnsToRevive = 2;

        int IEndTurnTrigger.Priority => -1; // Run last

        public void InitializeCorpse(CreatureInstance creature, int numberOfTurnsRequiredToRevive)
        {
            deadCreature = creature;
            numberOfTurnsToRevive = numberOfTurnsRequiredToRevive;

            // The countdown starts one above the requested turns: 2 gives 3, so the revive happens
            // on the third counted end of turn.
            turnsLeft = numberOfTurnsToRevive + 1;
        }

        protected override async Task<bool> OnUseItem()
        {
            // The creature name is filled in only when the creature has data; otherwise the
            // message keeps its previous variable.
            if (deadCreature?.CreatureData != null) EffectsAPI.SetLocalizedStringVariable(notificationContent, "creature_name", deadCreature.CreatureName);

            await EffectsAPI.ShowDialogueMessage(notificationContent);

            // The heart's effect is expected to be a WeeperHeartItemEffect, and it receives the
            // creature's name for its own message.
            ItemInstance heart = await EffectsAPI.AddItem(weeperHeart);
            if (deadCreature?.CreatureData != null)
                (heart.ItemEffect as WeeperHeartItemEffect).weeperName = deadCreature.CreatureName;

            return true;
        }

        public override string GetItemDescription(bool forceEnglish = false)
        {
            // The turns_left variable is set before reading, so the description shows the current
            // countdown.
            EffectsAPI.SetLocalizedStringVariable(ItemInstance.ItemData.ItemDescriptionLocalizedString, "turns_left", turnsLeft.ToString());

            if (forceEnglish)
                return EffectsAPI.GetStringInSpecificLanguage(ItemInstance.ItemData.ItemDescriptionLocalizedString, "en");

            return ItemInstance.ItemData.ItemDescriptionLocalizedString.GetLocalizedString();
        }

        private async Task Revive()
        {
            if (deadCreature == null)
            {
                Debug.LogError("Can't revive because corpse because dead creature is null");
                return;
            }

            // A creature that is already back has its corpse removed without a second revive.
            if (!IsCreatureStillDead())
            {
                Debug.LogError("Can't revive corpse because creature is no longer dead. It was ressurcted already.");
                await EffectsAPI.RemoveItem(ItemInstance);
                return;
            }

            // The creature joins the item holder's side at full health with no tokens, stops being
            // temporary, and leaves the graveyard before being added back.
            deadCreature.CurrentPlayerState = ItemInstance.CurrentPlayerState;

            deadCreature.CurrentHealth = deadCreature.MaxHealth;

            deadCreature.ClearTokens();
            deadCreature.IsTemporary = false;

            deadCreature.CurrentPlayerState.Graveyard.Remove(deadCreature);
            await EffectsAPI.AddCreature(deadCreature, deadCreature.CurrentPlayerState);

            EffectsAPI.SetLocalizedStringVariable(reviveMessage, "creature_name", deadCreature.CreatureName);
            await EffectsAPI.ShowDialogueMessage(reviveMessage);

            // Show the revived creature to the player.
            await deadCreature.CurrentPlayerState.BattleState.BattleManager.boardDisplayManager.cardSelectionMenu
                .AskForCardSelection(new List<CreatureInstance> { deadCreature }, new CardSelectionMenu.MenuSettings { maxNumberOfCards = 0 });

            await EffectsAPI.RemoveItem(ItemInstance);
        }

        /// <summary>
        /// Positive health, or presence on the board or in the draw pile, discard pile or hand,
        /// each count as alive.
        /// </summary>
        private bool IsCreatureStillDead()
        {
            if (deadCreature.CurrentHealth > 0)
                return false;

            if (deadCreature.CurrentPlayerState?.BattleState?.GetAllBoardCreatures()?.Contains(deadCreature) == true)
                return false;

            if (deadCreature.CurrentPlayerState?.DrawPile.Contains(deadCreature) == true)
                return false;

            if (deadCreature.CurrentPlayerState?.DiscardPile.Contains(deadCreature) == true)
                return false;

            if (deadCreature.CurrentPlayerState?.Hand.Contains(deadCreature) == true)
                return false;

            return true;
        }

        Task IEndTurnTrigger.OnEndTurn()
        {
            RefreshReference();

            if (deadCreature?.CreatureData == null)
                return Task.CompletedTask;

            // The countdown only runs for creatures that are not on player 2's side.
            if (deadCreature.CurrentPlayerState != null && deadCreature.IsPlayer2Creature)
                return Task.CompletedTask;

            turnsLeft--;

            if (turnsLeft <= 0)
                return Revive();

            return Task.CompletedTask;
        }

        /// <summary>
        /// If the lookup finds nothing, the current reference is kept.
        /// </summary>
        private void RefreshReference()
        {
            CreatureInstance creatureFromSave = EffectsAPI.GetCreatureById(deadCreature?.UniqueId);

            if (creatureFromSave != null)
                deadCreature = creatureFromSave;
        }

        Task IUndoTrigger.OnUndo()
        {
            RefreshReference();
            return Task.CompletedTask;
        }

        Task IUndoTrigger.OnRedo()
        {
            RefreshReference();
            return Task.CompletedTask;
        }
    }
}
