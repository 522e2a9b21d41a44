/*
 * Lets the player merge two of their creatures into one new creature built from fusedCreature. The
 * event loops on the fuse choice, and each failed attempt re-offers the last choice; failures are
 * a cancel, fewer than two picks, or a declined warning. Choosing leave ends the event. A
 * successful fusion raises the new creature's health and speed to match the stronger parent and
 * moves every talent and attack from both parents onto it as mutations. It then swaps the parents
 * out of the deck for the new creature.
 */
using Cysharp.Threading.Tasks;
using DisplayScripts;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class FuseCreatureDiaryEvent : AbstractDiaryEventBehaviour
{
    public LocalizedString fuseTitle;
    public LocalizedString warningContent;
    public LocalizedString selectTwoCreaturesWarning;
    public LocalizedString fuseChoice;
    public LocalizedString leaveChoice;
    /// <summary>
    /// Template for the creature produced by each fusion.
    /// </summary>
    public CreatureScriptableObject fusedCreature;

    protected override async UniTask PlayEventInternal()
    {
        foreach (var message in eventMessages)
        {
            await ShowText(message);
        }

        var choice = await RequestPlayerChoice(new DiaryChoice(fuseChoice), new DiaryChoice(leaveChoice));

        // Choice 0 is fuse and 1 is leave; the loop exits on a successful fusion or once the
        // player picks leave.
        while (choice == 0)
        {
            var success = await FuseCreatures();
            if (success)
            {
                break;
            }
            else
            {
                choice = await RepeatLastPlayerChoice();
            }
        }

        await CompleteEvent();
    }

    private async Task<bool> FuseCreatures()
    {
        var creatures = EventAPI.GetPlayerCreatures();
        var menuSettings = new CardSelectionMenu.MenuSettings()
        {
            allowCancel = true,
            title = fuseTitle.GetLocalizedString(),
            maxNumberOfCards = 2
        };
        var resolveCreatures = await EventAPI.AskForCardSelection(creatures, menuSettings);

        // An empty selection means the menu was cancelled; nothing changes and the caller
        // re-offers the choice.
        if (resolveCreatures.Count == 0)
        {
            return false;
        }

        // A single pick shows a warning and aborts before any creature is touched.
        if (resolveCreatures.Count < 2)
        {
            await WindowManager.DisplayOkInformation(selectTwoCreaturesWarning);
            return false;
        }
        var firstCreature = resolveCreatures[0];
        var secondCreature = resolveCreatures[1];
        // The confirmation comes after both creatures are known; declining returns false with both
        // parents unchanged.
        var proceed = await WindowManager.DisplayYesNoWarning(warningContent);
        
        if (!proceed) {return false;}

        var fusedCreatureInstance = new CreatureInstance(fusedCreature);

        //normalizing stats
        int highestHealth = Mathf.Max(firstCreature.MaxHealth, secondCreature.MaxHealth);
        int highestSpeed = Mathf.Max(firstCreature.Speed, secondCreature.Speed);
        // Adds one health mutation per point above one of the higher parent health; parents with
        // MaxHealth 4 and 6 give 5 mutations.
        for (int i = 0; i < highestHealth - 1; i++)
        {
            var mutation = new MaxHealthMutation(fusedCreatureInstance);
            fusedCreatureInstance.Mutations.Add(mutation);
        }

        // Same rule for speed: parents with Speed 3 and 2 give 2 speed mutations.
        for (int i = 0; i < highestSpeed - 1; i++)
        {
            var mutation = new SpeedMutation(fusedCreatureInstance);
            fusedCreatureInstance.Mutations.Add(mutation);
        }
        // Set after all stat mutations are added, so the fused creature starts at its full,
        // already-raised maximum.
        fusedCreatureInstance.CurrentHealth = fusedCreatureInstance.MaxHealth;

        //removing and turning the talents from the old creatures into new mutations
        
        foreach (var talent in firstCreature.TalentInstances.ToList())
        {
            // ToList takes a snapshot, so removing talents from the parent inside the loop does
            // not alter the sequence being enumerated; each removed talent is attached to the
            // fused creature as a TalentMutation.
            firstCreature.RemoveTalent(talent);
            var talentMutation = new TalentMutation(fusedCreatureInstance, talent);
            fusedCreatureInstance.Mutations.Add(talentMutation);
        }

        foreach (var talent in secondCreature.TalentInstances.ToList())
        {
            secondCreature.RemoveTalent(talent);
            var talentMutation = new TalentMutation(fusedCreatureInstance, talent);
            fusedCreatureInstance.Mutations.Add(talentMutation);
        }
        
        //adding the attacks from the old creatures into mutations
        
        foreach (var attack in firstCreature.AttackInstances.ToList())
        {
            // Uses the same snapshot pattern as the talents: each attack leaves its parent and
            // becomes an AttackMutation on the fused creature.
            firstCreature.RemoveAttack(attack);

            var mutation = new AttackMutation(fusedCreatureInstance, attack);
            fusedCreatureInstance.Mutations.Add(mutation);
        }
        
        foreach (var attack in secondCreature.AttackInstances.ToList())
        {
            secondCreature.RemoveAttack(attack);

            var mutation = new AttackMutation(fusedCreatureInstance, attack);
            fusedCreatureInstance.Mutations.Add(mutation);
        }

        // Both parents leave the deck only after all their talents and attacks have been moved,
        // and the fused creature is then added in their place.
        EventAPI.RemoveCreatureFromPlayerDeck(firstCreature);
        EventAPI.RemoveCreatureFromPlayerDeck(secondCreature);
        EventAPI.AddCreatureToPlayerDeck(fusedCreatureInstance);
        await EventAPI.ShowNewlyAddedCards(fusedCreatureInstance);
        return true;
    }
}
