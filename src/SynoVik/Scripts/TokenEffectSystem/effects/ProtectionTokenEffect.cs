/*
 * Softens one hit to the owner. Any positive damage becomes exactly 1, a message is queued for
 * after the current attack sequence, and the token removes itself.
 */
using System.Threading.Tasks;

public class ProtectionTokenEffect : AbstractTokenEffect, IReceiveDamageTrigger
{
    public UnityEngine.Localization.LocalizedString notificationContent;
    public int BeforeReceiveDamagePriority => -10;

    public async Task OnBeforeReceivedDamage(DamageContext damageContext)
    {
        if (damageContext.victim == TokenOwner)
        {
            // Zero or negative damage keeps the token for a later hit.
            if (damageContext.damageValue <= 0) return;

            damageContext.damageValue = 1;

            await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent);

            await EffectsAPI.RemoveTokenInstance(TokenOwner, TokenInstance);
        }
    }

    public Task OnAfterReceivedDamage(DamageContext damageContext)
    {
        return Task.CompletedTask;
    }
}
