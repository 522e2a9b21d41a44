/*
 * Before another creature attacks the owner, adds token either to the attacker or to the owner,
 * depending on targetType. For a non-stackable token the target is checked first, and the
 * notification is queued only if the target did not already have it. A stackable token always
 * queues the message.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class TokenWhenAttackedTalentEffect : AbstractTalentEffect
{
    public enum TargetType
    {
        AttackingEnemy,
        TalentOwner
    }
    public TargetType targetType;
    public TokenScriptableObject token;
    public LocalizedString notificationContent;

    /// <summary>
    /// Attacks where the owner is the attacker, or where someone else is the victim, are ignored.
    /// </summary>
    protected override async Task OnBeforeOtherCreatureAttacks(CreatureInstance creatureThatIsAttacking, DamageContext damageContext)
    {
        //If the Owner is the victim and the owners doesn't cause the attack
        if (damageContext.victim == TalentOwner &&
            creatureThatIsAttacking != TalentOwner)
        {
            if (targetType == TargetType.AttackingEnemy)
            {
                await AddTokenToTarget(creatureThatIsAttacking);
            }
            else if (targetType == TargetType.TalentOwner)
            {
                await AddTokenToTarget(TalentOwner);
            }
        }
    }

    private async Task AddTokenToTarget(CreatureInstance target)
    {
        bool alreadyHasToken = false;

        if(!token.IsStackable)
        {
            // This is read before AddToken, because it must describe the target's state before
            // this call.
            alreadyHasToken = EffectsAPI.HasToken(target, token);
        }
        
        await EffectsAPI.AddToken(target, token, null);
        
        if (!alreadyHasToken)
        {
            await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent);
        }
    }
}
