/*
 * Halves damage, rounding down, from attacks made by any creature other than the one opposite the
 * owner. A message is shown after the reduced hit. The before-damage hook sets a flag that the
 * after-damage hook reads and clears.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;


using Cysharp.Threading.Tasks;

public class PeripheralVisionTalentEffect : AbstractTalentEffect
{
    public float damageMultiplier = 0.5f;
    public LocalizedString notificationContent;

    /// <summary>
    /// Set when a hit is reduced, and cleared once the message is shown or when the owner is
    /// played.
    /// </summary>
    private bool needtoShowMessage = false;

    protected override Task OnThisCreaturePlayed()
    {
        needtoShowMessage = false;
        return base.OnThisCreaturePlayed();
    }

    protected override Task OnBeforeThisCreatureGetsDamaged(DamageContext damageContext)
    {
        // Damage from sources that are not attacks is left unchanged.
        AttackInstance attack = damageContext.damageSource as AttackInstance;

        if (attack != null)
        {
            CreatureInstance opposingCreature = BattleState.GetOpposingCreature(TalentOwner);
            // When nothing is opposite, opposingCreature is null, so every attack with an owner is
            // reduced.
            if (attack.Owner != opposingCreature)
            {
                // Example: 7 damage times 0.5 is 3.5, which rounds down to 3. A 1-damage hit
                // becomes 0.
                damageContext.damageValue = Mathf.FloorToInt(damageContext.damageValue * damageMultiplier);
                needtoShowMessage = true;
            }
        }
        return Task.CompletedTask;
    }

    protected override async Task OnAfterThisCreatureGetsDamaged(DamageContext damageContext)
    {
        if (needtoShowMessage)
        {
            await EffectsAPI.ShowDialogueMessage(notificationContent);
            needtoShowMessage = false;
        }
    }
}
