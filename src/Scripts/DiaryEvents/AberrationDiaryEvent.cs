/*
 * Offers the player a custom creature built in steps. After the intro messages and a take-or-leave
 * choice, the player picks a base creature, then a talent and then a move for each configured
 * slot. Each pick is made from three clones of the current creature, each carrying one candidate
 * ability. The chosen clone replaces createdCreature at every step, so abilities build up on it.
 * The progression counter records how many steps are done, so a cancelled menu resumes at the same
 * step when the take button is clicked again, and the finished creature is shown and added to the
 * deck.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DisplayScripts;
using UnityEngine;
using UnityEngine.Localization;

public class AberrationDiaryEvent : AbstractDiaryEventBehaviour
{
    /// <summary>
    /// Each entry becomes one selectable creature in the first menu, and the player keeps exactly
    /// one.
    /// </summary>
    public List<CreatureScriptableObject> baseCreatures = new List<CreatureScriptableObject>();

    public int numberOfTalents = 2;
    public int numberOfMoves = 2;
    public LocalizedString takeCreatureChoice;
    public LocalizedString leaveChoice;
    public LocalizedString chooseStatsTitle;
    public LocalizedString chooseTalentTitle;
    public LocalizedString chooseMoveTitle;
    
    private const int abilitiesToChooseFrom = 3;
    
    private const int talentDangerLevel = 4;
    private const int moveDangerLevel = 5;
    
    private CreatureInstance createdCreature;
    /// <summary>
    /// Steps finished so far: 0 before a base creature is chosen, 1 after it, then plus one per
    /// talent and per move taken; it also feeds the random seeds.
    /// </summary>
    private int progression = 0;
    
    protected override async UniTask PlayEventInternal()
    {
        foreach (var diaryMessage in eventMessages)
        {
            await ShowText(diaryMessage);
        }
        
        progression = 0;
        // Index 0 is the take choice and 1 is leave; the loop reads the choice again after each
        // cancelled build.
        int selection = await RequestPlayerChoice(new DiaryChoice(takeCreatureChoice), new DiaryChoice(leaveChoice));
        while (true)
        {
            if (selection == 0)
            {
                if (await ShowAllSequentialChoices())
                {
                    await EventAPI.ShowNewlyAddedCards(new[] { createdCreature });
                    EventAPI.AddCreatureToPlayerDeck(createdCreature);
                    break;
                }
            }
            else
            {
                break;
            }
            // Waits for the same buttons to be clicked again, since their callbacks complete
            // whichever selection task is current.
            selection = await RepeatLastPlayerChoice();
        }

        await CompleteEvent();
    }

    /**
     * Method will return false if any of the selections are cancelled
     */
    private async Task<bool> ShowAllSequentialChoices()
    {
        if (progression <= 0)
        {
            if (!await SelectCreature())
            {
                return false;
            }
            progression++;
        }
        // With two talents, after the base creature progression is 1, so 2 - 0 = 2 talents remain;
        // if the second talent menu was cancelled, progression is 2 and only 1 remains.
        int talentsLeft = numberOfTalents - (progression - 1);
        for (int i = 0; i < talentsLeft; i++)
        {
            if (!await ShowTalentChoice(createdCreature))
            {
                return false;
            }
            progression++;
        }
        // Once talents are done progression is 1 + numberOfTalents plus moves taken, e.g. 3 with
        // two talents and no moves gives 2 - 0 = 2 moves; inside the move stage talentsLeft is
        // zero or negative, so the talent loop is skipped.
        int movesLeft = numberOfMoves - (progression - 1 - numberOfTalents);
        for (int i = 0; i < movesLeft; i++)
        {
            if (!await ShowMoveChoice(createdCreature))
            {
                return false;
            }
            progression++;
        }
        return true;
    }
    
    private async Task<bool> SelectCreature()
    {
        var creatures = await EventAPI.AskForCardSelection(GenerateAberrationCreatures(), 
            new CardSelectionMenu.MenuSettings()
            {
                title = chooseStatsTitle.GetLocalizedString(),
                allowCancel = true,
                maxNumberOfCards = 1
            }
            );
        // An empty result means the menu was cancelled; progression is not advanced, so the next
        // attempt starts again at this step.
        if (creatures.Count == 0)
        {
            return false;
        }
        createdCreature = creatures.FirstOrDefault();
        return true;
    }

    private async Task<bool> ShowTalentChoice(CreatureInstance creature)
    {
        List<CreatureInstance> creaturesToChooseFrom = new List<CreatureInstance>();
        var talentsToChooseFrom = GetTalentsToChooseFrom(creature);
        // Each of the three clones gets one different candidate talent, so picking a card picks
        // both the talent and the creature that already carries it.
        for (int i = 0; i < abilitiesToChooseFrom; i++)
        {
            CreatureInstance creatureClone = creature.Clone();
            creatureClone.AddNonMutationTalent(new TalentInstance(talentsToChooseFrom[i], creatureClone, false));
            creaturesToChooseFrom.Add(creatureClone);
        }
        
        await UniTask.NextFrame();
        
        var creatures = await EventAPI.AskForCardSelection(creaturesToChooseFrom, 
            new CardSelectionMenu.MenuSettings()
            {
                title = chooseTalentTitle.GetLocalizedString(),
                allowCancel = true,
                maxNumberOfCards = 1
            }
            );
        if (creatures.Count == 0)
        {
            return false;
        }
        // The chosen clone becomes the creature that later steps build on.
        createdCreature = creatures.FirstOrDefault();
        return true;
    }

    private async Task<bool> ShowMoveChoice(CreatureInstance creature)
    {
        List<CreatureInstance> creaturesToChooseFrom = new List<CreatureInstance>();
        var movesToChooseFrom = GetMovesToChooseFrom(creature);
        for (int i = 0; i < abilitiesToChooseFrom; i++)
        {
            CreatureInstance creatureClone = creature.Clone();
            creatureClone.AddNonMutationMove(new AttackInstance(movesToChooseFrom[i], creatureClone, false));
            creaturesToChooseFrom.Add(creatureClone);
        }
        
        await UniTask.NextFrame();
        
        var creatures = await EventAPI.AskForCardSelection(creaturesToChooseFrom, 
            new CardSelectionMenu.MenuSettings()
            {
                title = chooseMoveTitle.GetLocalizedString(),
                allowCancel = true,
                maxNumberOfCards = 1
            }
        );
        if (creatures.Count == 0)
        {
            return false;
        }
        createdCreature = creatures.FirstOrDefault();
        return true;
    }

    private List<CreatureInstance> GenerateAberrationCreatures()
    {
        // Builds fresh instances on every call, so a cancelled and retried selection offers new
        // ones.
        return baseCreatures.ConvertAll(x => new CreatureInstance(x, null));
    }
    
    private List<TalentScriptableObject> GetTalentsToChooseFrom(CreatureInstance creature)
    {
        List<TalentScriptableObject> talentsAlreadyChosen = new List<TalentScriptableObject>();
        for (int i = 0; i < abilitiesToChooseFrom; i++)
        {
            // Rebuilt on each pass, so the random pick is given the creature's current talents
            // plus those already offered this round.
            var talentsToTakeIntoAccount = creature.TalentInstances.ConvertAll(x => x.TalentData).Concat(talentsAlreadyChosen).ToList();
            // The seed string appends the slot index and progression to the event seed, e.g. slot
            // 1 at progression 2 appends "12", so each slot at each step gets its own generator.
            var talentToAdd = DiaryEventAPI.GetRandomTalent(new SeededNumberGenerator(seededNumberGenerator.Seed + i.ToString() + progression.ToString()), talentsToTakeIntoAccount, talentDangerLevel);
            talentsAlreadyChosen.Add(talentToAdd);
        }
        return talentsAlreadyChosen;
    }
    
    private List<AttackScriptableObject> GetMovesToChooseFrom(CreatureInstance creature)
    {
        List<AttackScriptableObject> movesAlreadyChosen = new List<AttackScriptableObject>();
        for (int i = 0; i < abilitiesToChooseFrom; i++)
        {
            var movesToTakeIntoAccount = creature.AttackInstances.ConvertAll(x => x.AttackData).Concat(movesAlreadyChosen).ToList();
            // Same scheme as the talent list, using the creature's attacks and the move danger
            // level.
            var move = DiaryEventAPI.GetRandomMove(new SeededNumberGenerator(seededNumberGenerator.Seed + i.ToString() + progression.ToString()), movesToTakeIntoAccount, moveDangerLevel);
            movesAlreadyChosen.Add(move);
        }
        return movesAlreadyChosen;
    }
}
