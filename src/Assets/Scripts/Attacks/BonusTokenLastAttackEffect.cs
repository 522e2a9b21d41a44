/*
 * After dealing normal damage, compares speeds with the target and, when the chosen condition
 * matches, gives a token either to the attacker or to the target, then queues a notification.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class BonusTokenLastAttackEffect : AbstractAttackEffect
{
    public TokenScriptableObject bonusToken;
    public int amount = 1;
    public BonusConditionUser bonusCondition;
    public TargetType targetType;

    public LocalizedString notificationContent;

    public enum BonusConditionUser
    {
        NeedToAttackLast,
        NeedToAttackFirst
    }

    public enum TargetType
    {
        AttackOwner,
        EnemyTarget
    }

    protected override async Task OnUseAttack()
    {
        await base.OnUseAttack();

        CreatureInstance target = Target;

        // With no target, or with equal speeds, no token is given.
        if (target == null) return;
        if (AttackOwner.Speed == target?.Speed) return;
        // A slower attacker counts as moving last; at speed 3 against 5, NeedToAttackLast applies
        // the token.
        bool usedMoveLast = AttackOwner.Speed < target?.Speed;
        // Target is read after the damage step, so it reflects the slot as it stands afterwards.
        CreatureInstance tokentarget = targetType == TargetType.AttackOwner ? AttackOwner : Target;


        if (bonusCondition == BonusConditionUser.NeedToAttackLast)
        {
            if (usedMoveLast)
            {
                await TryToApplyToken(tokentarget);
            }
        }
        else if (bonusCondition == BonusConditionUser.NeedToAttackFirst)
        {
            if (!usedMoveLast)
            {
                await TryToApplyToken(tokentarget);
            }
        }
    }

    /// <summary>
    /// Uses only Amount, so NumberOfTurnsLeft keeps the TokenSettings default.
    /// </summary>
    private async Task TryToApplyToken(CreatureInstance tokentarget)
    {
        TokenInstance.TokenSettings tokenSettings = new TokenInstance.TokenSettings();
        tokenSettings.Amount = amount;
        await EffectsAPI.AddToken(tokentarget, bonusToken, tokenSettings);
        await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent);
    }
}
