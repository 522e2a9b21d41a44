/*
 * When this attack kills a creature that has talents, gives the attacker a talent mutation for
 * each of those talents, unless its attack and talent mutations already reach the configured cap,
 * in which case a refusal message is shown instead.
 */
using System.Linq;
using System.Threading.Tasks;
using UnityEngine.Localization;

public class AssimilateAttackEffect : AbstractAttackEffect
{
    public LocalizedString notificationContent;

    protected override async Task OnThisCreatureKilledTarget(CreatureInstance killedCreature,
        DamageContext damageContext)
    {
        // Kills by other sources, and victims without talents, do nothing.
        if (damageContext.damageSource != AttackInstance) return;
        if (killedCreature.TalentInstances.Count == 0) return;

        // Only attack and talent mutations count toward the cap.
        var currentAbilities =
            AttackOwner.Mutations.Count(x => x is AttackMutation || x is TalentMutation);

        // The cap is checked once, before any talent is added: with a cap of 3, 2 current
        // mutations and a victim with 2 talents, the attacker ends with 4.
        if (currentAbilities >= ConstantsManager.BattleConfig.maxMutationsForAbilitiesThatGiveMutations)
        {
            await EffectsAPI.ShowDialogueMessage(ConstantsManager.BattleConfig.cantGetMoreMutationsTalentMessage);
            return;
        }

        AcquireEnemyTalent(killedCreature);
        await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent);
    }

    private void AcquireEnemyTalent(CreatureInstance enemy)
    {
        foreach (TalentInstance talentInstance in enemy.TalentInstances)
        {
            TalentMutation mutation = new TalentMutation(AttackOwner, talentInstance.TalentData);
            AttackOwner.Mutations.Add(mutation);
        }
    }
}
