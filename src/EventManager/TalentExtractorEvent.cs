/*
 * Event effect whose option 0 lets the player pick one creature with talents or attacks, chosen by
 * elementToExtract. It then offers one essence item per talent or attack of that creature. If an
 * essence is taken, it goes into the run's items and the creature is removed from the run. Backing
 * out of either menu changes nothing. Option 1 leaves the event, and other indices do nothing.
 */
using DisplayScripts;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class TalentExtractorEvent : AbstractEventEffect
{
    public ItemScriptableObject talentEssence;
    public ItemScriptableObject attackEssence;
    public ElementToExtract elementToExtract;

    public enum ElementToExtract
    {
        Talent,
        Attack,
    }

    public override void OnSelectOption(EventScriptableObject.EventChoice selectedOption, int optionIndex)
    {
        if (optionIndex == 0)
        {
            ExtractEssence();
        }
        else if (optionIndex == 1)
        {
            EventsAPI.LeaveEvent();
        }
    }

    /// <summary>
    /// async void, so OnSelectOption returns at once while both selection menus are awaited.
    /// </summary>
    private async void ExtractEssence()
    {
        // Filter list to only manage creatures with talents or attacks
        List<CreatureInstance> creaturesToDisplay = new List<CreatureInstance>();
        if (elementToExtract == ElementToExtract.Talent)
        {
            // Creatures with nothing to extract are filtered out, so every offered creature yields
            // at least one essence.
            creaturesToDisplay = EventsAPI.GetPlayerCreatures().FindAll(x => x.TalentInstances.Count > 0);
        }
        else if (elementToExtract == ElementToExtract.Attack)
        {
            creaturesToDisplay = EventsAPI.GetPlayerCreatures().FindAll(x => x.AttackInstances.Count > 0);
        }
            
        // Show a popup to the player to select a creature to extract from
        var settings = new CardSelectionMenu.MenuSettings
        {
            maxNumberOfCards = 1,
            title = "Kill a creature to get its " + elementToExtract.ToString()

        };

        var selectedCreatures = await EventsAPI.AskForCardSelection<CreatureInstance>(creaturesToDisplay, settings);

        // FirstOrDefault gives null when nothing is selected, which ends the effect without
        // changes.
        CreatureInstance selectedCreature = selectedCreatures.FirstOrDefault();

        if (selectedCreature == null)
        {
            return;
        }
        // Spawn essences for all the talents of the selected creature as well as an ignore option

        var collectedEssences = new List<ItemInstance>();

        if (elementToExtract == ElementToExtract.Talent)
        {
            foreach (TalentInstance talent in selectedCreature.TalentInstances)
            {
                // The template's ItemEffect must be an EssenceItemEffect; otherwise the as-cast
                // yields null and the assignment throws.
                ItemInstance essenceItem = new ItemInstance(talentEssence);
                (essenceItem.ItemEffect as EssenceItemEffect).talentToInfuse = talent;
                collectedEssences.Add(essenceItem);
            }
        }
        else if (elementToExtract == ElementToExtract.Attack)
        {
            foreach (AttackInstance attack in selectedCreature.AttackInstances)
            {
                ItemInstance essenceItem = new ItemInstance(attackEssence);
                (essenceItem.ItemEffect as EssenceItemEffect).attackToInfuse = attack;
                collectedEssences.Add(essenceItem);
            }
        }
        
        var menuSettings2 = new CardSelectionMenu.MenuSettings
        {
            maxNumberOfCards = 1,
            title = "Choose an essence to keep"

        };
        // One frame passes between closing the first menu and requesting the second.
        await UniTask.NextFrame();
        var selectedEssenceItems = await EventsAPI.AskForCardSelection<ItemInstance>(collectedEssences, menuSettings2);
        var selectedEssenceItem = selectedEssenceItems.FirstOrDefault();
        // Add the selected essence to the player's inventory
        if (selectedEssenceItem != null)
        {
            // The creature is removed only once an essence is taken, so backing out of the second
            // menu keeps it.
            RunManager.Instance.PlayerItems.Add(selectedEssenceItem);
            // Remove the selected creature from the player's creatures
            RunManager.Instance.PlayerCreatures.Remove(selectedCreature);
        }
    }
}
