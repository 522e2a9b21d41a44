/*
 * Runs a diary event where the player picks one creature and sets its speed and max health to a
 * fixed number. The player can choose a regular value, or a higher value that also adds a random
 * curse. PlayEventInternal loops between the three-way choice and SelectCreature until a creature
 * is confirmed or the player leaves. SelectCreature stores the pick in creatureChosen, which
 * PlayEventInternal then passes to SetMutations before showing the changed card. The target number
 * is put into each title and warning string through its "number" variable before that string is
 * displayed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DisplayScripts;
using UnityEngine;
using UnityEngine.Localization;
using Random = UnityEngine.Random;

public class BalanceDiaryEffect : AbstractDiaryEventBehaviour
{
    public LocalizedString standardChoice;
    public LocalizedString curseChoice;
    public LocalizedString leaveChoice;
    public LocalizedString setHpAndSpeedTitle;
    public LocalizedString setHpAndSpeedWithCurseTitle;
    public LocalizedString normalWarning;
    public LocalizedString cursedWarning;

    public int regularHpAndSpeed = 5;
    public int curseHpAndSpeed = 7;
    /// <summary>
    /// Set by SelectCreature only after the player confirms the warning, and reset at the start of
    /// every play so an earlier pick is not reused.
    /// </summary>
    CreatureInstance creatureChosen = null;
    protected override async UniTask PlayEventInternal()
    {
        creatureChosen = null;
        // Filled here because SelectCreature reads the titles with GetLocalizedString without
        // setting their number again.
        SetLocalizedStringVariable(setHpAndSpeedTitle, "number", regularHpAndSpeed.ToString());
        SetLocalizedStringVariable(setHpAndSpeedWithCurseTitle, "number", curseHpAndSpeed.ToString());

        // Play all event messages
        foreach (var message in eventMessages)
        {
            await ShowText(message);
        }

        // Get the initial player choice
        int playerChoice = await RequestPlayerChoice(new List<DiaryChoice>
            { new DiaryChoice(standardChoice), new DiaryChoice(curseChoice), new DiaryChoice(leaveChoice)}.ToArray());

        // Loop continuously until the player leaves the event
        while (playerChoice is 0 or 1)
        {
            // Step 1: Allow the player to select a creature
            if (await SelectCreature(playerChoice == 0 ? setHpAndSpeedTitle : setHpAndSpeedWithCurseTitle,
                    playerChoice == 0 ? normalWarning : cursedWarning, playerChoice == 0 ? regularHpAndSpeed : curseHpAndSpeed))
            {
                // Breaks with playerChoice still 0 or 1, which the check below relies on to tell a
                // confirmed pick from leaving.
                break;
            }

            // If player cancels, re-show event choices from the beginning
            playerChoice = await RepeatLastPlayerChoice();
        }

        // Choice 0 means regularHpAndSpeed with no curse and choice 1 means curseHpAndSpeed with a
        // curse, while any other index is leave and changes nothing.
        if (playerChoice is not (0 or 1))
        {
            await CompleteEvent();
            return;
        }
        SetMutations(creatureChosen, playerChoice == 0 ? regularHpAndSpeed : curseHpAndSpeed,
            playerChoice == 1);
        await EventAPI.ShowCards(null, new[] { creatureChosen });
        // Complete the event when the player leaves
        await CompleteEvent();
    }
    /// <summary>
    /// Allows the player to select a creature whose health and speed will be set.
    /// </summary>
    private async Task<bool> SelectCreature(LocalizedString title, LocalizedString warning, int hpSpeedNumber)
    {
        List<CreatureInstance> selectedCreature = await EventAPI.AskForCardSelection(EventAPI.GetPlayerCreatures(),
            new CardSelectionMenu.MenuSettings()
            {
                allowCancel = true,
                maxNumberOfCards = 1,
                title = title.GetLocalizedString()
            });

        // If the player canceled the selection, return false
        if (selectedCreature.Count == 0)
        {
            return false;
        }

        SetLocalizedStringVariable(warning, "number", hpSpeedNumber.ToString());
        var warningChoice = await WindowManager.DisplayYesNoWarning(warning);
        if (!warningChoice)
        {
            return false;
        }
        var instance = selectedCreature.FirstOrDefault();
        if (instance == null)
        {
            return false;
        }
        creatureChosen = instance;
        return true;
    }

    /// <summary>
    /// Sets each stat by adding a mutation that carries the difference, not by overwriting the base
    /// value. Example: target 5 on a creature with speed 3 and max health 8 adds SpeedMutation(+2)
    /// and MaxHealthMutation(-3).
    /// </summary>
    private void SetMutations(CreatureInstance creature, int hpAndSpeed, bool applyCurse)
    {
        var speedDiff = hpAndSpeed - creature.Speed;
        var hpDiff = hpAndSpeed - creature.MaxHealth;
        if (speedDiff != 0)
        {
            creature.Mutations.Add(new SpeedMutation(creature, speedDiff));
        }
        if (hpDiff != 0)
        {
            creature.Mutations.Add(new MaxHealthMutation(creature, hpDiff));
            // When max health changes, current health is refilled to the new max.
            creature.CurrentHealth = creature.MaxHealth;
        }

        // Keeps current health between 1 and the max even when no health mutation was added.
        creature.CurrentHealth = Mathf.Clamp(creature.CurrentHealth, 1, creature.MaxHealth);

        if (applyCurse)
        { 
            DiaryEventAPI.AddRandomCurseToCreature(creature, new SeededNumberGenerator(null));
        }
    }
}
