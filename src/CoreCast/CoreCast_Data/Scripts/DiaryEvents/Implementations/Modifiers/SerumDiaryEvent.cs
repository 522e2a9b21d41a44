/*
 * Makes the player pick one party creature and gives it numberOfAbilities random rolls. For each
 * roll, a 0.5 chance passed to IsLucky decides between a talent and an attack. Picks use the
 * seeded generator and the party's highest danger level, and a null pick adds nothing for that
 * roll. The changed creature is then shown.
 */
using Cysharp.Threading.Tasks;

public class SerumDiaryEvent : AbstractDiaryEventBehaviour
{
    /// <summary>
    /// Upper bound on the mutations added, since null picks lower the actual count.
    /// </summary>
    public int numberOfAbilities = 2;

    [UnityEngine.SerializeField]
    public UnityEngine.Localization.LocalizedString chooseCreatureChoice;

    protected override async UniTask PlayEventInternal()
    {
        foreach(var eventMessage in this.eventMessages)
        {
            await this.ShowText(eventMessage);
        }

        await RequestPlayerChoice(new DiaryChoice(this.chooseCreatureChoice));

        // The choice is obligatory, so the player cannot back out once the serum choice is made.
        var selectedCreature = await RequestObligatoryCardChoice(null, EventAPI.GetPlayerCreatures());

        for (int i = 0; i < this.numberOfAbilities; i++)
        {
            if (EventAPI.IsLucky(0.5f, this.seededNumberGenerator))
            {
                var randomTalent = DiaryEventAPI.GetRandomTalent(
                    this.seededNumberGenerator,
                    selectedCreature.TalentInstances.ConvertAll(x => x.TalentData),
                    EventAPI.GetHighestDangerLevelFromPlayerCreatures());

                if (randomTalent == null)
                {
                    continue;
                }

                selectedCreature.Mutations.Add(new TalentMutation(selectedCreature, randomTalent));
            }
            else
            {
                var randomMove = DiaryEventAPI.GetRandomMove(
                    this.seededNumberGenerator,
                    selectedCreature.AttackInstances.ConvertAll(x => x.AttackData),
                    EventAPI.GetHighestDangerLevelFromPlayerCreatures());

                if (randomMove == null)
                {
                    continue;
                }

                selectedCreature.Mutations.Add(new AttackMutation(selectedCreature, randomMove));
            }
        }

        await EventAPI.ShowCards(null, selectedCreature);
        await CompleteEvent();
    }
}
