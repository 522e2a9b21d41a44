/*
 * Multiplies damage dealt by the owner by factor when the victim carries tokenToCheck, then shows
 * a message after the current attack sequence. With the default factor of 2, a 3-damage hit
 * becomes 6.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class DoubleDamageIfTargetHasTokenTalentEffect : AbstractTalentEffect
{
    public int factor = 2;
    public TokenScriptableObject tokenToCheck;
    public LocalizedString notificationContent;

    protected override async Task OnBeforeOtherCreatureGetsDamaged(DamageContext damageContext)
    {
        if (damageContext.damageSource.TryGetSourceCreature() != TalentOwner)
        {
            return;
        }

        bool hasToken = false;

        if (EffectsAPI.HasToken(damageContext.victim, tokenToCheck))
        {
            hasToken = true;
        }

        if (hasToken)
        {
            damageContext.damageValue *= factor;
            await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent);
        }
    }
}
