/*
 * Runs a charging move. Each use short of the threshold adds one to a counter and animates. The
 * use that completes the count evolves the attacker and strips this move from the evolved
 * creature. The number of uses still needed is written to the description variable "uses" at
 * initialization and on each update.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;

public class AscensionAttackEffect : AbstractAttackEffect
{
    public int numberOfUsesNeeded = 2;
    public LocalizedString notificationContent;

    /// <summary>
    /// The counter is a public serialized field, so progress is kept by Clone.
    /// </summary>
    [HideInInspector] public int currentUses = 0;

    private int UsesStillNeeded => numberOfUsesNeeded - currentUses;

    protected override async Task OnUseAttack()
    {
        // With numberOfUsesNeeded 2, the first use sees 2 still needed and raises currentUses to
        // 1; the second sees 1 and ascends.
        if (UsesStillNeeded > 1)
        {
            currentUses++;
            await PlayStatusAttackAnimation();
            await Cysharp.Threading.Tasks.UniTask.Delay(300);
        }
        else
        {
            await Ascend();
        }
    }


    private async Task Ascend()
    {
        CreatureInstance evolution =
            await EffectsAPI.EvolveCreature(AttackOwner, EvolutionDatabaseScriptableObject.EvolutionType.Other, false);
        // The loop walks an array copy of the mutations and removes the attack generated by any
        // mutation that added this attack's data, so the evolved form does not keep this move.
        foreach (AbstractMutation mutation in evolution.Mutations.ToArray())
        {
            if (mutation is AttackMutation attackMutation)
                if (attackMutation._additionalAttack == AttackInstance.AttackData)
                    evolution.RemoveAttack(attackMutation.GeneratedAttack);
        }


        await EffectsAPI.ShowDialogueMessage(notificationContent);
    }

    protected override Task OnUpdate()
    {
        // The description is refreshed on every update so the displayed count follows currentUses.
        AttackInstance.SetDescriptionVariable("uses", UsesStillNeeded.ToString());
        return Task.CompletedTask;
    }

    public override void ExtraInitializeLogic()
    {
        AttackInstance.SetDescriptionVariable("uses", UsesStillNeeded.ToString());
    }
}
