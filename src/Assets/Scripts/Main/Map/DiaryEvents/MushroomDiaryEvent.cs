/*
 * Feeds one creature a normal or a cursed mushroom, each adding health and speed mutations; the
 * cursed one gives larger bonuses plus a random curse. No leave option is offered, so the event
 * repeats the last choice until a mushroom has been given. Each attempt picks a creature and fills
 * the warning text with its name and the bonuses. Changes are applied only once the player
 * confirms.
 */
using Cysharp.Threading.Tasks;
using DisplayScripts;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class MushroomDiaryEvent : AbstractDiaryEventBehaviour
{
    public LocalizedString giveMushroomChoice;
    public LocalizedString giveCursedMushroomChoice;
    public LocalizedString leaveChoice;

    /// <summary>
    /// Normal mushroom bonuses; the cursed pair below replaces them when the cursed option is
    /// picked.
    /// </summary>
    public int healthIncrease = 1;
    public int speedIncrease = 1;
    public int cursedHealthIncrease = 3;
    public int cursedSpeedIncrease = 3;

    public LocalizedString giveMushroomWarning;
    public LocalizedString giveCursedMushroomWarning;
    
   public LocalizedString selectNormalTitle;
   public LocalizedString selectCursedTitle;

    protected override async UniTask PlayEventInternal()
    {
        foreach (var message in eventMessages)
        {
            await ShowText(message);
        }

        var choice = await RequestPlayerChoice(new DiaryChoice(giveMushroomChoice),
            new DiaryChoice(giveCursedMushroomChoice));

        // Exits only after a successful GiveMushroom; a missing selection or a declined warning
        // loops back to the repeated choice.
        while (true)
        {
            if (choice == 0)
            {
                var success = await GiveMushroom(false);
                if (success)
                {
                    break;
                }
            }
            else if (choice == 1)
            {
                var success = await GiveMushroom(true);
                if (success)
                {
                    break;
                }
            }

            choice = await RepeatLastPlayerChoice();
        }

        await CompleteEvent();
    }

    private async Task<bool> GiveMushroom(bool isCursed)
    {
        // Copies the creature list into a new list before passing it to the picker.
        var creatures = new List<CreatureInstance>(EventAPI.GetPlayerCreatures());
        var menuSettings = new CardSelectionMenu.MenuSettings()
        {
            maxNumberOfCards = 1,
            title = isCursed ? selectCursedTitle.GetLocalizedString() : selectNormalTitle.GetLocalizedString()
        };

        var resolvedCreature = await EventAPI.AskForCardSelection(creatures, menuSettings);
        // An empty selection yields null and aborts without changes.
        var selectedCreature = resolvedCreature.FirstOrDefault();

        if (selectedCreature == null)
        {
            return false;
        }

        var warningMessage = isCursed ? giveCursedMushroomWarning : giveMushroomWarning;
        var hpBonus = isCursed ? cursedHealthIncrease : healthIncrease;
        var speedBonus = isCursed ? cursedSpeedIncrease : speedIncrease;
        
        // The warning variables are filled in after the creature is known, so the text names it.
        SetLocalizedStringVariable(warningMessage, "creature", selectedCreature.CreatureName);
        SetLocalizedStringVariable(warningMessage, "health", hpBonus.ToString());
        SetLocalizedStringVariable(warningMessage, "speed", speedBonus.ToString());
        
        var proceed = await WindowManager.DisplayYesNoWarning(warningMessage);

        if (!proceed)
        {
            return false;
        }
        
        MutateCreature(selectedCreature, hpBonus, speedBonus);

        if (isCursed)
        {
            // The curse is added after the stat mutations and is drawn with the event's seeded
            // generator.
            DiaryEventAPI.AddRandomCurseToCreature(selectedCreature, seededNumberGenerator);
        }
        
        await EventAPI.ShowCards(null, selectedCreature);
        

        return true;
    }

    private void MutateCreature(CreatureInstance creature, int healthBonus, int speedBonus)
    {
        // Adds one MaxHealthMutation and one SpeedMutation per bonus point; the cursed defaults
        // add three of each.
        for (int i = 0; i < healthBonus; i++)
        {
            var mutation = new MaxHealthMutation(creature);
            creature.Mutations.Add(mutation);
        }

        for (int i = 0; i < speedBonus; i++)
        {
            var mutation = new SpeedMutation(creature);
            creature.Mutations.Add(mutation);
        }
            
        EventAPI.Heal(creature, speedBonus);
    }
}
