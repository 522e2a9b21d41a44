/*
 * After one heal choice, the player must pick a creature. That creature gains healAmount current
 * health and loses every curse talent before its card is shown.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;

public class PurifyingOasisDiaryEvent : AbstractDiaryEventBehaviour
{
    public LocalizedString healChoice;

    public int healAmount = 2;

    protected override async Cysharp.Threading.Tasks.UniTask PlayEventInternal()
    {
        foreach (var message in eventMessages)
        {
            await ShowText(message);
        }

        await RequestPlayerChoice(new DiaryChoice(healChoice));
        var creature = await this.RequestObligatoryCardChoice(null, EventAPI.GetPlayerCreatures());
        Heal(creature);
        await EventAPI.ShowCards(null, creature);
        await CompleteEvent();
    }

    private void Heal(CreatureInstance creatureToHeal)
    {
        creatureToHeal.CurrentHealth += healAmount;
        // Iterates a snapshot so curses can be removed from the creature while looping.
        foreach (var talent in creatureToHeal.TalentInstances.ToList())
        {
            if (talent.IsCurse)
            {
                creatureToHeal.RemoveTalent(talent);
            }
        }
    }

}
