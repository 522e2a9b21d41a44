/*
 * Offers a trade between maximum health and speed on one creature, with a third choice to leave.
 * Both stat choices open a creature picker and then a confirmation, and cancelling either one
 * re-offers the last choice. A confirmed change stores the creature in chosenCreature so the event
 * can show its card before completing. The localized choice and warning texts receive their
 * numbers from the serialized amounts before they are shown.
 */
using System.Linq;
using System.Threading.Tasks;
using DisplayScripts;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;

public class MetabolismShiftDiaryEvent : AbstractDiaryEventBehaviour
{
    public LocalizedString giveHpChoice;
    public LocalizedString giveSpeedChoice;
    public LocalizedString leaveChoice;

    /// <summary>
    /// Set by SelectCreatureToMutate on success and read by PlayEventInternal to show the changed
    /// card.
    /// </summary>
    private CreatureInstance chosenCreature;

    /// <summary>
    /// HP option: the creature gains hpBoost maximum health and loses speedMinus speed.
    /// </summary>
    [Header("Plus HP, Minus Speed")]
    public int hpBoost = 3;
    public int speedMinus = 3;
    /// <summary>
    /// Speed option: the creature gains speedBoost speed and loses hpMinus maximum health.
    /// </summary>
    [Header("Plus Speed, Minus HP")]
    public int speedBoost = 4;
    public int hpMinus = 1;

    public LocalizedString giveHpWarning;
    public LocalizedString giveSpeedWarning;

    protected override async Cysharp.Threading.Tasks.UniTask PlayEventInternal()
    {
        foreach (var message in eventMessages)
        {
            await ShowText(message);
        }
        
        // These variables must be set before RequestPlayerChoice so the button texts show the
        // configured amounts.
        SetLocalizedStringVariable(giveHpChoice, "plus_hp", hpBoost.ToString());
        SetLocalizedStringVariable(giveHpChoice, "minus_speed", speedMinus.ToString());
        
        SetLocalizedStringVariable(giveSpeedChoice, "plus_speed", speedBoost.ToString());
        SetLocalizedStringVariable(giveSpeedChoice, "minus_hp", hpMinus.ToString());
        
        var choice = await RequestPlayerChoice(new DiaryChoice(giveHpChoice), new DiaryChoice(giveSpeedChoice),
            new DiaryChoice(leaveChoice));

        while (true)
        {
            if (choice == 0)
            {
                var success = await SelectCreatureToMutate(true);
                if (success)
                {
                    break;
                }
            }
            else if (choice == 1)
            {
                var success = await SelectCreatureToMutate(false);
                if (success)
                {
                    break;
                }
            }
            else
            {
                // Leave completes the event and returns here, so the card display after the loop
                // is skipped.
                await CompleteEvent();
                return;
            }
            choice = await RepeatLastPlayerChoice();
        }

        await EventAPI.ShowCards(null, chosenCreature);

        await CompleteEvent();
    }

    private async Task<bool> SelectCreatureToMutate(bool giveHp)
    {
        var creatures = EventAPI.GetPlayerCreatures();
        var menuSettings = new CardSelectionMenu.MenuSettings()
        {
            maxNumberOfCards = 1,
            allowCancel = true
        };
        var selectedCreature = await EventAPI.AskForCardSelection(creatures, menuSettings);

        if (selectedCreature.Count == 0)
        {
            return false;
        }

        // The chosen warning receives the same variables as the matching choice text.
        var warningMessage = giveHp ? giveHpWarning : giveSpeedWarning;
        if (giveHp)
        {
            SetLocalizedStringVariable(warningMessage, "plus_hp", hpBoost.ToString());
            SetLocalizedStringVariable(warningMessage, "minus_speed", speedMinus.ToString());
        }
        else
        {
            SetLocalizedStringVariable(warningMessage, "plus_speed", speedBoost.ToString());
            SetLocalizedStringVariable(warningMessage, "minus_hp", hpMinus.ToString());

        }
        
        var proceed = await WindowManager.DisplayYesNoWarning(warningMessage);
        if (!proceed)
        {
            return false;
        }
        
        var resolvedCreature = selectedCreature.FirstOrDefault();
        if (resolvedCreature == null)
        {
            return false;
        }

        // Signs depend on the option. With the defaults, the HP option gives speedGive -3 and
        // hpGive +3, and the speed option gives speedGive +4 and hpGive -1.
        var speedGive = giveHp ? -speedMinus : speedBoost;
        var hpGive = giveHp ? hpBoost : -hpMinus;
        // Limits the loss so that MaxHealth plus hpGive equals 1. For example, a creature with
        // MaxHealth 1 taking -1 gets hpGive 0.
        if (resolvedCreature.MaxHealth + hpGive <= 0)
        {
            //making sure that a creature doesn't die due to lack of health
            hpGive = -resolvedCreature.MaxHealth + 1;
        }

        resolvedCreature.Mutations.Add(new SpeedMutation(resolvedCreature, speedGive));
        resolvedCreature.Mutations.Add(new MaxHealthMutation(resolvedCreature, hpGive));
        // Current health moves by the same amount and is then clamped to 1..MaxHealth, read after
        // the mutations are added. For example, 2 of 5 with hpGive -1 becomes 1.
        resolvedCreature.CurrentHealth += hpGive;
        resolvedCreature.CurrentHealth = Mathf.Clamp(resolvedCreature.CurrentHealth, 1, resolvedCreature.MaxHealth);
        chosenCreature = resolvedCreature;
        return true;
    }
}
