/*
 * Swaps one chosen creature for a random creature of the same danger level, clamped to 1..4.
 * Cancelling the picker or declining the warning re-offers the last choice, while leaving or a
 * finished trade completes the event. The replacement is drawn by weight with the seeded
 * generator. It comes from creatures allowed to appear, excluding the traded creature's own data.
 */
using System.Linq;
using System.Threading.Tasks;
using DisplayScripts;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;

public class MysteryTradeDiaryEvent : AbstractDiaryEventBehaviour
{
    public LocalizedString tradeChoice;
    public LocalizedString leaveChoice;
    public LocalizedString tradeTitle;
    public LocalizedString successTradeTitle;

    public LocalizedString warningContent;

    protected override async Cysharp.Threading.Tasks.UniTask PlayEventInternal()
    {
        foreach (var message in eventMessages)
        {
            await ShowText(message);
        }

        var choice = await RequestPlayerChoice(new DiaryChoice(tradeChoice), new DiaryChoice(leaveChoice));

        // Choice 0 trades; any other choice leaves.
        while (true)
        {
            if (choice == 0)
            {
                var success = await TradeCreature();
                if (success)
                {
                    break;
                }
            }
            else
            {
                break;
            }

            choice = await RepeatLastPlayerChoice();
        }

        await CompleteEvent();
    }

    private async Task<bool> TradeCreature()
    {
        var creatures = EventAPI.GetPlayerCreatures();
        var menuSettings = new CardSelectionMenu.MenuSettings()
        {
            maxNumberOfCards = 1,
            allowCancel = true,
            title = tradeTitle.GetLocalizedString()
        };
        var resolvedCreatures = await EventAPI.AskForCardSelection(creatures, menuSettings);
        if (resolvedCreatures.Count == 0)
        {
            return false;
        }

        var creatureToTrade = resolvedCreatures.FirstOrDefault();

        if (creatureToTrade == null)
        {
            return false;
        }

        var proceed = await WindowManager.DisplayYesNoWarning(warningContent);
        if (!proceed)
        {
            return false;
        }

        var newCreature = GetRandomTradeCreature(creatureToTrade);
        // The new creature is added before the old one is removed, then shown under the success
        // title.
        EventAPI.AddCreatureToPlayerDeck(newCreature);
        EventAPI.RemoveCreatureFromPlayerDeck(creatureToTrade);
        
        await EventAPI.ShowCards(successTradeTitle,  newCreature);

        // Trading a creature whose card type is Fullscreen unlocks the TradeLegendary achievement.
        if (creatureToTrade.CreatureData.CardType == CreatureScriptableObject.CreatureCardType.Fullscreen)
        {
            AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.TradeLegendary);
        }

        return true;
    }

    private CreatureInstance GetRandomTradeCreature(CreatureInstance creatureToTrade)
    {
        // Danger levels outside 1..4 are pulled into range: 0 becomes 1 and 6 becomes 4.
        var dangerLevelToGet = Mathf.Clamp(creatureToTrade.DangerLevel, 1, 4);

        // ToList builds a new list, so the RemoveAll filters below leave the index's own
        // collection untouched.
        var availableCreatures = ConstantsManager.CreatureIndex.objectList.Values.ToList();

        availableCreatures.RemoveAll((x) => x.DangerLevel != dangerLevelToGet);
        availableCreatures.RemoveAll((x) => !x.IsAllowedToAppear());

        // Removes the traded creature's own data so it cannot be drawn as its own replacement.
        if (availableCreatures.Contains(creatureToTrade.CreatureData))
            availableCreatures.Remove(creatureToTrade.CreatureData);

        // Draws the replacement weighted by randomnessWeight with the seeded generator.
        return new CreatureInstance(availableCreatures
            .GetRandomWeightedElementWithSeed(seededNumberGenerator, x => x.randomnessWeight));
    }
}
