/*
 * Runs the damaging attack for Normal moves or the status animation for Status moves. Then, if a
 * random roll allows it, it applies tokenData to either the owner or the target with the
 * configured amount and optional turn limit, and plays vfx on that creature.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class GenericTokenAttackEffect : AbstractAttackEffect
{
    public enum TargetType
    {
        AttackOwner,
        EnemyTarget
    } 
    
    public TokenScriptableObject tokenData;
    public bool limitedNumberOfTurns;
    public int numberOfTurns;

    public int tokenAmount = 1;
    
    /// <summary>
    /// A value of 1 always applies the token; e.g. 0.3 skips the token for any roll above 0.3.
    /// </summary>
    [Range(0, 1)] public float percentageChanceToApplyToken = 1;

    public LocalizedString notificationContent;

    public TargetType targetType;

    public VfxDataScriptableObject vfx;
    
    protected override async Task OnUseAttack()
    {
        if(AttackInstance.MoveType == AttackScriptableObject.AttackType.Normal)
        {
            await base.OnUseAttack();
        }
        else if(AttackInstance.MoveType == AttackScriptableObject.AttackType.Status)
        {
            await PlayStatusAttackAnimation(true);
        }

        // Returning here skips both the token and the notification.
        if (RandomManager.RandomFloat(0, 1) > percentageChanceToApplyToken) return;
        
            
        var target = (targetType == TargetType.AttackOwner)
                    ? AttackOwner
                    : Target;
            
        var settings = new TokenInstance.TokenSettings();
            
        if (limitedNumberOfTurns)
        {
            settings.NumberOfTurnsLeft = numberOfTurns;
        }

        settings.Amount = tokenAmount;

        EffectsAPI.PlayVfx(vfx, target);
        
        await EffectsAPI.AddToken(target, tokenData, settings);

        // The notification appears only for chance-based tokens, and only after the roll
        // succeeded.
        if (percentageChanceToApplyToken < 1)
        {
            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }
    }
}
