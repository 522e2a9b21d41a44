/*
 * A normal move hits the target first. The user then takes selfDamage without an animation and
 * gains damageBoost stacks of the configured attack token; with the defaults that is 3 damage for
 * 5 stacks.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class BloodRitualAttackEffect : AbstractAttackEffect
{
    public int selfDamage = 3;
    public int damageBoost = 5;

    public LocalizedString notificationContent;

    protected override async Task OnUseAttack()
    {
        if (AttackInstance.MoveType == AttackScriptableObject.AttackType.Normal)
        {
            await base.OnUseAttack();
        }

        // The message is shown only when a localized string is assigned.
        if (notificationContent != null)
        {
            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }

        await EffectsAPI.DamageCreatureWithoutAttackAnimation(AttackOwner, selfDamage);
        // With damageBoost 0 the move ends after the self-damage and adds no token.
        if (damageBoost == 0) return;
        TokenInstance.TokenSettings tokenSettings = new TokenInstance.TokenSettings();
        tokenSettings.Amount = damageBoost;
        await EffectsAPI.AddToken(AttackOwner, ConstantsManager.BattleConfig.attackToken, tokenSettings);
    }
}
