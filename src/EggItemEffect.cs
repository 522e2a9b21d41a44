/*
 * An egg item that counts down finished battles and hatches into a random creature at a battle
 * start once the count reaches zero. Using it on a creature fully heals that creature after a
 * yes/no confirmation. The remaining count is written into the item description whenever it
 * changes, and a per-item seed drives which creature hatches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DisplayScripts;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Localization;

public class EggItemEffect : AbstractItemEffect, IBattleStart, IBattleEndOutsideOfBoard
{
    public int numberOfBattlesToHatch;
    public int healAmount = 2;
    public int dangerLevel = 1;
    [SerializeField, HideInInspector]
    private string randomSeed = "temp";
    public LocalizedString warningMessage;
    public LocalizedString hatchMessage;
    public LocalizedString newCreatureAddedTitle;
    public LocalizedString hatchMessage2;

    protected override void OnInitialize()
    {
        // A "temp" or blank seed is replaced with a new GUID; any other stored seed is kept, so an
        // egg that already has a seed keeps it.
        if (randomSeed == "temp" || randomSeed.IsNullOrWhitespace())
        {
            randomSeed = System.Guid.NewGuid().ToString();
        }

        EffectsAPI.SetLocalizedStringVariable(ItemInstance.ItemData.ItemDescriptionLocalizedString, "number_of_battles", numberOfBattlesToHatch.ToString());
    }
    
    protected override async Task<bool> OnUseItem()
    {
        if(!await WindowManager.DisplayYesNoWarning(warningMessage))
        {
            return false;
        }
        SoundsManager.PlaySound(SoundsManager.SoundsHolder.useFood);
        // Heals exactly the missing health, e.g. a creature at 4 of 10 HP is healed by 6.
        await HealTarget(Target.MaxHealth - Target.CurrentHealth);
        return true;
    }

    public override string GetArrowTextCreatureHover(CreatureInstance hoveredCreature)
    {
        return "\nAll <sprite name=hp>";
    }

    async Task IBattleStart.OnBattleStart(BattleState battleState)
    {
        // The check uses <= so that a count driven below zero still hatches.
        if (numberOfBattlesToHatch <= 0)
        {
            await EffectsAPI.ShowDialogueMessage(hatchMessage);
            var hatchedCreature = GetRandomEggCreature();
            if(hatchedCreature == null) return;
            await EffectsAPI.AddCreature(hatchedCreature, battleState.Player1State);
            
            // The menu is awaited with zero selectable cards; only then is the egg removed and the
            // creature's name set on hatchMessage2 before that message is shown.
            await battleState.BattleManager.boardDisplayManager.cardSelectionMenu.AskForCardSelection(new List<CreatureInstance>{hatchedCreature}, new CardSelectionMenu.MenuSettings{ title = newCreatureAddedTitle.GetLocalizedString(), maxNumberOfCards = 0});
            
            await EffectsAPI.RemoveItem(ItemInstance);
            EffectsAPI.SetLocalizedStringVariable(hatchMessage2, "creature_name", hatchedCreature.CreatureName);
            await EffectsAPI.ShowDialogueMessage(hatchMessage2);
        }
    }
    
    private CreatureInstance GetRandomEggCreature()
    {
        var allCreatures =  ConstantsManager.CreatureIndex.objectList.Values.ToList();
        // Only creatures at exactly this egg's dangerLevel that are allowed to appear remain; one
        // of them is then picked by randomnessWeight with a generator built from the seed.
        allCreatures.RemoveAll(x => x.DangerLevel != dangerLevel);
        allCreatures.RemoveAll(x => !x.IsAllowedToAppear());
        var randomCreature = allCreatures.GetRandomWeightedElementWithSeed(new SeededNumberGenerator(randomSeed), x => x.randomnessWeight);

        return new CreatureInstance(randomCreature);
    }

    Task IBattleEndOutsideOfBoard.OnBattleEndOutsideOfBoard(BattleState battleState)
    {
        // Decrements at each battle end, e.g. a start value of 2 reaches 0 after two battles, and
        // the next battle start hatches the egg.
        numberOfBattlesToHatch--;
        EffectsAPI.SetLocalizedStringVariable(ItemInstance.ItemData.ItemDescriptionLocalizedString, "number_of_battles", numberOfBattlesToHatch.ToString());

        return Task.CompletedTask;
    }
}
