/*
 * Swaps speed, max health and current health between two party creatures. The cancelable picker
 * allows up to two cards. Picking fewer than two shows a notice; that case and a declined warning
 * both repeat the last choice, and the leave option ends the event. The swap is stored as
 * mutations that hold the difference between the two values; current health is then swapped and
 * clamped into 1 to MaxHealth.
 */
using Cysharp.Threading.Tasks;
using DisplayScripts;
using System.Linq;
using System.Threading.Tasks;

public class SwapStatsDiaryEvent : AbstractDiaryEventBehaviour
{
    [UnityEngine.SerializeField]
    public UnityEngine.Localization.LocalizedString swapStatsTitle;

    [UnityEngine.SerializeField]
    public UnityEngine.Localization.LocalizedString warningContent;

    [UnityEngine.SerializeField]
    public UnityEngine.Localization.LocalizedString selectTwoCreaturesWarning;

    [UnityEngine.SerializeField]
    public UnityEngine.Localization.LocalizedString swapChoice;

    [UnityEngine.SerializeField]
    public UnityEngine.Localization.LocalizedString leaveChoice;

    protected override async UniTask PlayEventInternal()
    {
        foreach (var eventMessage in this.eventMessages)
        {
            await this.ShowText(eventMessage);
        }

        // 0 swaps and 1 leaves.
        var playerChoiceIndex = await RequestPlayerChoice(new DiaryChoice(swapChoice), new DiaryChoice(leaveChoice));

        while (true)
        {
            if (playerChoiceIndex == 0)
            {
                if (await SwapStats()) break;
            }
            else
            {
                break;
            }

            playerChoiceIndex = await RepeatLastPlayerChoice();
        }

        await CompleteEvent();
    }

    private async Task<bool> SwapStats()
    {
        var playerCreatures = EventAPI.GetPlayerCreatures();

        var creaturesSelectedForSwapping = await EventAPI.AskForCardSelection(playerCreatures, new CardSelectionMenu.MenuSettings
        {
            allowCancel = true,
            maxNumberOfCards = 2,
            title = this.swapStatsTitle.GetLocalizedString()
        });

        if (creaturesSelectedForSwapping.Count == 0)
        {
            return false;
        }

        // A single selected creature gets a notice and returns to the choice without any change.
        if (creaturesSelectedForSwapping.Count < 2)
        {
            await WindowManager.DisplayOkInformation(this.selectTwoCreaturesWarning);
            return false;
        }

        var firstCreature = creaturesSelectedForSwapping[0];
        var secondCreature = creaturesSelectedForSwapping[1];

        if (!await WindowManager.DisplayYesNoWarning(this.warningContent))
        {
            return false;
        }

        // All six values are captured before any mutation is added, so each creature's target
        // comes from the other's values before the swap.
        var initSpeed2 = secondCreature.Speed;
        var initHealth2 = secondCreature.MaxHealth;
        var initCHealth2 = secondCreature.CurrentHealth;

        var initSpeed1 = firstCreature.Speed;
        var initHealth1 = firstCreature.MaxHealth;
        var initCHealth1 = firstCreature.CurrentHealth;
      
        // Example: speeds of 3 and 5 give the first creature a +2 speed mutation and the second a
        // -2 one.
        firstCreature.Mutations.Add(new SpeedMutation(firstCreature, initSpeed2 - firstCreature.Speed));
        firstCreature.Mutations.Add(new MaxHealthMutation(firstCreature, initHealth2 - firstCreature.MaxHealth));

        secondCreature.Mutations.Add(new SpeedMutation(secondCreature, initSpeed1 - secondCreature.Speed));
        secondCreature.Mutations.Add(new MaxHealthMutation(secondCreature, initHealth1 - secondCreature.MaxHealth));

        firstCreature.CurrentHealth = initCHealth2;
        secondCreature.CurrentHealth = initCHealth1;

        // The clamp keeps health between 1 and the new maximum; for example, current health 7
        // moved onto a creature with max health 5 becomes 5.
        firstCreature.CurrentHealth = UnityEngine.Mathf.Clamp(firstCreature.CurrentHealth, 1, firstCreature.MaxHealth);
        secondCreature.CurrentHealth = UnityEngine.Mathf.Clamp(secondCreature.CurrentHealth, 1, secondCreature.MaxHealth);

        await EventAPI.ShowCards(null, firstCreature, secondCreature);

        return true;
    }
}
