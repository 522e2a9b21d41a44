/*
 * Adds a flat bonus to this attack's damage when the speed comparison with the target matches the
 * chosen condition, and queues a notification.
 */
using UnityEngine.Localization;

public class BonusHitLastAttackEffect : AbstractAttackEffect
{
    public int damageBonus = 2;
    public BonusConditionUser bonusCondition;
    public enum BonusConditionUser
    {
        NeedToAttackLast,
        NeedToAttackFirst
    }

    public LocalizedString notificationContent;

    protected override int GetDamage()
    {
        int damage = base.GetDamage();
        CreatureInstance target = Target;

        // With no target, or with equal speeds, the damage stays at the base value.
        if (target == null) return base.GetDamage();
        if (AttackOwner.Speed == target?.Speed) return base.GetDamage();
        // A slower attacker counts as moving last: at speed 3 against 5, NeedToAttackLast adds
        // damageBonus, giving base plus 2 by default.
        bool usedMoveLast = AttackOwner.Speed < target?.Speed;

        if (bonusCondition == BonusConditionUser.NeedToAttackLast)
        {
            if (usedMoveLast)
            {
                damage += damageBonus;
                EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent);
            }
        }
        else if (bonusCondition == BonusConditionUser.NeedToAttackFirst)
        {
            if (!usedMoveLast)
            {
                damage += damageBonus;
                EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent);
            }
        }

        return damage;
    }
}
