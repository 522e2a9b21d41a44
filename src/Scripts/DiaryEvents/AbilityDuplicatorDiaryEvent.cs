/*
 * Lets the player turn one ability of a creature into several essence items. After the intro and a
 * single choice button, the player picks a creature. The player then picks one essence from those
 * generated for that creature's non-curse talents and all its attacks. numberOfCopiesToGet new
 * essences of the chosen ability go to the inventory and are shown. Dictionaries map each offered
 * essence back to its source ability, so the original can be removed from the creature when
 * EmptySyringeItemEffect.ShouldRemoveAbilityFromTarget returns true, and any cancel returns false
 * so the event waits for the button again before restarting at creature selection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DisplayScripts;
using UnityEngine;
using UnityEngine.Localization;

public class AbilityDuplicatorDiaryEvent : AbstractDiaryEventBehaviour
{
    public int numberOfCopiesToGet = 2;
    public LocalizedString selectAbilityChoice;
    public LocalizedString chooseAbilityTitle;
    public LocalizedString spoilsTitle;

    protected override async UniTask PlayEventInternal()
    {
        for (int i = 0; i < eventMessages.Count; i++)
        {
            await ShowText(eventMessages[i]);
        }

        // The index of the single choice is ignored; it only gates the first selection.
        await RequestPlayerChoice(new DiaryChoice(selectAbilityChoice));
        
        while (true)
        {

            if (await ShowAbilitySelection())
            {
                break;
            }
            await RepeatLastPlayerChoice();
        }
        
        await CompleteEvent();
    }
    
    private async Task<bool> ShowAbilitySelection()
    {
        CardSelectionMenu.MenuSettings menuSettings = new CardSelectionMenu.MenuSettings()
        {
            maxNumberOfCards = 1,
            title = chooseAbilityTitle.GetLocalizedString()
        };

        // If no creature has a non-curse talent or an attack, true is returned, so the event ends
        // with no menu and no reward.
        if (HasNoAbilitiesToDuplicate())
        {
            return true;
        }

        await UniTask.NextFrame();
        var selectedCreature = await EventAPI.AskForCardSelection(GetPlayerCreaturesWithAbilities(), 
            menuSettings
        );

        // Cancelling, or picking a creature with neither talents nor attacks, returns false so the
        // player can start over.
        if (selectedCreature.FirstOrDefault() == null || 
            selectedCreature.FirstOrDefault().TalentInstances.Count == 0 && selectedCreature.FirstOrDefault().AttackInstances.Count == 0)
        {
            return false;
        }
        
        await UniTask.NextFrame();

        
        // Generate essences based on cards
        List<ItemInstance> essences = new List<ItemInstance>();
        Dictionary<ItemInstance, TalentInstance> essencesAndOriginalTalentCombo = new Dictionary<ItemInstance, TalentInstance>();
        Dictionary<ItemInstance, AttackInstance> essencesAndOriginalMoveCombo = new Dictionary<ItemInstance, AttackInstance>();
        foreach (var talent in selectedCreature.FirstOrDefault().TalentInstances)
        {
            // Cursed talents are not offered for duplication.
            if (!talent.IsCurse)
            {
                var talentEssence = EventAPI.GenerateTalentEssence(talent.TalentData);
                essences.Add(talentEssence);
                essencesAndOriginalTalentCombo.Add(talentEssence, talent);
            }
        }
        foreach (var move in selectedCreature.FirstOrDefault().AttackInstances)
        {
            var moveEssence = EventAPI.GenerateAttackEssence(move.AttackData);
            essences.Add(moveEssence);
            essencesAndOriginalMoveCombo.Add(moveEssence, move);
        }

        var selectedItems = await EventAPI.AskForCardSelection(essences, 
            menuSettings
        );

        var selectedItem = selectedItems.FirstOrDefault();
        if (selectedItem != null)
        {
            // The essence effect can hold both fields; essenceType decides which one is used, and
            // the other is cleared.
            var selectedItemEffect = selectedItem.ItemEffect as EssenceItemEffect;
            AttackInstance selectedAttack = selectedItemEffect.attackToInfuse;
            TalentInstance selectedTalent = selectedItemEffect.talentToInfuse;
            if (selectedItemEffect.essenceType == EssenceItemEffect.EssenceType.Talent)
            {
                selectedAttack = null;
            }
            else if (selectedItemEffect.essenceType == EssenceItemEffect.EssenceType.Attack)
            {
                selectedTalent = null;
            }

            // Reached when the essence type matches neither kind or the matching field is empty;
            // the error is logged and treated like a cancel.
            if (selectedAttack == null && selectedTalent == null)
            {
                Debug.LogError("AbilityDuplicatorDiaryEvent: No talent or attack to duplicate");
                return false;
            }

            // Generate the list of essences to give to the player
            ItemInstance[] generatedEssences = new ItemInstance[numberOfCopiesToGet];
            // Each copy is a new essence built from the ability's data, e.g. two copies give two
            // separate items, while the original instance is left on the creature here.
            for (int i = 0; i < numberOfCopiesToGet; i++)
            {
                var generatedEssence = selectedAttack != null ? EventAPI.GenerateAttackEssence(selectedAttack.AttackData) : EventAPI.GenerateTalentEssence(selectedTalent.TalentData);
                EventAPI.AddItemToPlayerInventory(generatedEssence);
                generatedEssences[i] = generatedEssence;
            }
            // End of generation of duplicate essences
            
            // Handle preserving the move with the item "Empty Syringe"
            if (EmptySyringeItemEffect.ShouldRemoveAbilityFromTarget(selectedItem, selectedCreature.FirstOrDefault()))
            {
                if (selectedItemEffect.essenceType == EssenceItemEffect.EssenceType.Attack)
                {
                    selectedCreature.FirstOrDefault().RemoveAttack(essencesAndOriginalMoveCombo[selectedItem]);
                }
                if (selectedItemEffect.essenceType == EssenceItemEffect.EssenceType.Talent)
                {
                    selectedCreature.FirstOrDefault().RemoveTalent(essencesAndOriginalTalentCombo[selectedItem]);
                }
            }
            
            await UniTask.NextFrame();
            await EventAPI.ShowCards(spoilsTitle, generatedEssences);
            
            return true;
        }

        // Cancelling the essence menu returns false, which restarts at creature selection.
        return false;
    }

    private bool HasNoAbilitiesToDuplicate()
    {
        foreach (var playerCreature in EventAPI.GetPlayerCreatures())
        {
            if (playerCreature.TalentInstances.Where(x => !x.IsCurse).Count() > 0 
                || playerCreature.AttackInstances.Count > 0)
            {
                return false;
            }
        }

        return true;
    }
    
    private List<CreatureInstance> GetPlayerCreaturesWithAbilities()
    {
        // Unlike HasNoAbilitiesToDuplicate, any talent counts here, cursed or not.
        return EventAPI.GetPlayerCreatures().Where(creature => creature.TalentInstances.Count > 0 || creature.AttackInstances.Count > 0).ToList();
    }
}
