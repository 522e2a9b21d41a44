/*
 * Reacts when the owner or one of its allies uses a Status move. It shows one notification, deals
 * damageAmount to every enemy of the owner without an attack animation, then pauses briefly.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using System.Threading.Tasks;
using UnityEngine.Localization;

public class ReactiveTalentEffect : AbstractTalentEffect
{
    public int damageAmount = 1;
    public LocalizedString notificationContent;
    
    protected override async Task OnAfterThisCreatureUseMove(AttackInstance move)
    {
        await DamageEnemiesIfNeeded(move);
    }

    protected override async Task OnAfterOtherCreatureUseMove(CreatureInstance moveUser, AttackInstance move)
    {
        if (!EffectsAPI.AreCreatureAllies(TalentOwner, moveUser))
        {
            return;
        }

        await DamageEnemiesIfNeeded(move);
    }

    private async Task DamageEnemiesIfNeeded(AttackInstance move)
    {
        // Only Status moves trigger the effect; attacks and other move types return here.
        if (move.MoveType != AttackScriptableObject.AttackType.Status)
        {
            return;
        }
        
        List<CreatureInstance> enemies = EffectsAPI.GetCreatureEnemies(TalentOwner);

        // With no enemies, the message is skipped as well.
        if (enemies.Count == 0)
        {
            return;
        }
        
        await EffectsAPI.ShowDialogueMessage(notificationContent);

        foreach (var enemy in enemies)
        {
            await EffectsAPI.DamageCreatureWithoutAttackAnimation(enemy, damageAmount);
        }
        
        // Waits 250 milliseconds after the last hit before the hook completes.
        await UniTask.Delay(250);
    }
}
