/*
 * On placement, copies each talent of the enemy opposite the owner as a new TalentMutation on the
 * owner and records it in generatedTalentMutations. The same records are used to remove the copies
 * when the owner retreats or when the battle ends while the owner is off the board. Both exit
 * paths go through RemoveGeneratedTalents.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class AssimilatorTalentEffect : AbstractTalentEffect, IBattleEndOutsideOfBoard
{
    public LocalizedString notificationContent;

    [SerializeField]
    private List<TalentMutation> generatedTalentMutations = new List<TalentMutation>();

    protected override async Task OnThisCreaturePlayed()
    {
        var opposingEnemy = EffectsAPI.GetOpposingEnemy(TalentOwner);

        if (opposingEnemy == null)
        {
            return;
        }

        generatedTalentMutations ??= new List<TalentMutation>();

        if (opposingEnemy.TalentInstances.Count == 0)
        {
            return;
        }

        foreach (var talent in opposingEnemy.TalentInstances)
        {
            var talentMutation = new TalentMutation(TalentOwner, talent.TalentData);

            generatedTalentMutations.Add(talentMutation);

            TalentOwner.Mutations.Add(talentMutation);
        }

        await EffectsAPI.ShowDialogueMessage(notificationContent);
    }

    void RemoveGeneratedTalents()
    {
        // The owner can be null at battle end; the list is cleared either way, so a later
        // placement starts empty.
        if (TalentOwner != null)
        {
            foreach (TalentMutation talentMutation in generatedTalentMutations)
            {
                TalentOwner.Mutations.Remove(talentMutation);
            }
        }
        generatedTalentMutations.Clear();
    }

    protected override Task OnBeforeRetreatThisCreature()
    {
        RemoveGeneratedTalents();
        return Task.CompletedTask;
    }

    Task IBattleEndOutsideOfBoard.OnBattleEndOutsideOfBoard(BattleState battleState)
    {
        RemoveGeneratedTalents();
        return Task.CompletedTask;
    }
}
