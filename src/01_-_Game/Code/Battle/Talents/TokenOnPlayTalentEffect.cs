/*
 * Applies a token to a configurable set of targets when the owner is played, when it retreats, or
 * both. ApplyToken gathers targets from targetType and can widen them to the target's allies. It
 * builds one shared TokenSettings with the amount and an optional turn limit, adds the token to
 * each non-null target, and shows one message if any target was non-null. On play,
 * onlyApplyTokenIfEnemyisSlower can cancel all of this.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class TokenOnPlayTalentEffect : AbstractTalentEffect
{
    public bool applyTokenWhenPlaced = true;
    public VfxDataScriptableObject vfx;
    public bool applyTokenOnRetreat;
    public TokenScriptableObject token;
    public enum TargetType
    {
        TalentOwner,
        EnemyTarget,
        AllEnemies,
    }

    public TargetType targetType;
    public int tokenAmount = 1;
    public bool applyTokenToTargetAllies;
    public bool limitedNumberOfTurns;
    public int numberOfTurns;
    public LocalizedString notificationContent;

    /// <summary>
    /// Set only inside ApplyToken and reset at its end, so each call decides the message afresh.
    /// </summary>
    bool needToShowMessage;

    public bool onlyApplyTokenIfEnemyisSlower = false;

    protected override async Task OnThisCreaturePlayed()
    {
        if (onlyApplyTokenIfEnemyisSlower)
        {
            var enemy = BattleState.GetOpposingCreature(TalentOwner);
            var owner = TalentOwner;

            // Cancels when the enemy's speed is equal or higher. If there is no enemy, the
            // null-conditional comparison is false and the token still applies. Example: enemy 4
            // against owner 4 cancels, while enemy 3 against owner 4 applies.
            if (enemy?.Speed >= owner.Speed)
                return;
        }

        if (applyTokenWhenPlaced)
            await ApplyToken();
    }

    protected override async Task OnBeforeRetreatThisCreature ()
    {
        if (applyTokenOnRetreat)
            await ApplyToken ();
    }

    private async Task ApplyToken ()
    {
        List<CreatureInstance> targets = new List<CreatureInstance>();

        if (targetType == TargetType.TalentOwner)
        {
            targets.Add(TalentOwner);

            if (applyTokenToTargetAllies)
            {
                targets.AddRange(EffectsAPI.GetCreatureAllies(TalentOwner));
            }
        }
        else if (targetType == TargetType.EnemyTarget)
        {
            // The opposing creature may be null. It stays in the list, is skipped by the null
            // checks below, and PlayVfx is still called for it.
            targets.Add(BattleState.GetOpposingCreature(TalentOwner));

            if (applyTokenToTargetAllies)
            {
                targets.AddRange(EffectsAPI.GetCreatureAllies(BattleState.GetOpposingCreature(TalentOwner)));
            }
        }
        else if (targetType == TargetType.AllEnemies)
        {
            targets.AddRange(EffectsAPI.GetCreatureEnemies(TalentOwner));
        }

        TokenInstance.TokenSettings tokenSettings = new TokenInstance.TokenSettings();

        if (limitedNumberOfTurns)
        {
            tokenSettings.NumberOfTurnsLeft = numberOfTurns;
        }

        tokenSettings.Amount = tokenAmount;

        // The same tokenSettings object is passed to every AddToken call.
        foreach (var target in targets)
        {
            EffectsAPI.PlayVfx(vfx, target);

            if (target != null)
            {
                await EffectsAPI.AddToken(target, token, tokenSettings);
            }
        }

        // The message is shown once, not once per target, as long as at least one target was
        // non-null.
        foreach (var target in targets)
        {
            if (target != null)
            {
                needToShowMessage = true;
            }
        }

        if (needToShowMessage)
        {
            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }

        needToShowMessage = false;
    }
}
