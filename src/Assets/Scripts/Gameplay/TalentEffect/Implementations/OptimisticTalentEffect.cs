/*
 * Heals the owner after it uses a move, as long as the damage its attacks dealt to other creatures
 * during that move stayed at or below maxDamageAmount. Damage is added up in the other-creature
 * damage hook and reset after each move and at end of turn.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

using Cysharp.Threading.Tasks;

public class OptimisticTalentEffect : AbstractTalentEffect
{
    public int maxDamageAmount = 1;
    public int healAmount = 1;

    public LocalizedString notificationContent;

    [SerializeField]
    private int accumulatedDamage = 0;

    protected override async Task OnAfterOtherCreatureGetsDamaged(DamageContext damageContext)
    {
        // Damage from sources that are not attacks, such as tokens or talents, is not counted.
        if (damageContext.damageSource is not AttackInstance)
        {
            return;
        }

        if (damageContext.damageSource.TryGetSourceCreature() != TalentOwner)
        {
            return;
        }

        accumulatedDamage += damageContext.damageValue;
    }

    protected override async Task OnAfterThisCreatureUseMove(AttackInstance move)
    {
        // Example: with maxDamageAmount 1, a move that dealt 0 or 1 damage heals, and a move that
        // dealt 2 does not.
        if (accumulatedDamage <= maxDamageAmount)
        {
            await EffectsAPI.HealCreature(TalentOwner, healAmount);

            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }

        // Reset whether or not a heal happened, so each move is judged on its own damage.
        accumulatedDamage = 0;
    }

    protected override Task OnEndTurn()
    {
        accumulatedDamage = 0;
        return Task.CompletedTask;
    }
}
