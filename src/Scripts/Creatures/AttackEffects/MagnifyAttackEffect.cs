/*
 * Adds damageBoost to this attack's damage and shows notificationContent if another creature of
 * the same player dealt damage this turn with a MagnifyAttackEffect attack. Both the damage and
 * the message use the same history check.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class MagnifyAttackEffect : AbstractAttackEffect
{
    public int damageBoost = 7;
    public LocalizedString notificationContent;

    protected override async Task OnUseAttack()
    {
        await base.OnUseAttack();
        if (HasMagnifyBeenUsedThisTurn())
        {
            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }
    }

    /// <summary>
    /// When the check passes, a base damage of 5 becomes 12 with the default boost of 7.
    /// </summary>
    protected override int GetDamage()
    {
        if (HasMagnifyBeenUsedThisTurn())
        {
            return base.GetDamage() + damageBoost;
        }
        return base.GetDamage();
    }

    /// <summary>
    /// This scans the current turn's damage contexts and accepts only attack sources that meet
    /// three conditions: the source has a different owner, that owner has the same player state,
    /// and the attack's effect is a MagnifyAttackEffect. This creature's own earlier hits therefore
    /// never count.
    /// </summary>
    bool HasMagnifyBeenUsedThisTurn()
    {
        foreach (var creatureInstance in BattleState.BattleHistory.GetCurrentTurnHistory().damageContexts)
        {
            if (creatureInstance.damageSource is AttackInstance attack)
            {
                if (attack?.Owner != AttackOwner)
                {
                    if (attack?.Owner.CurrentPlayerState == AttackOwner.CurrentPlayerState && attack.AttackEffect is MagnifyAttackEffect)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }
}
