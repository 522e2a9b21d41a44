/*
 * Raises the owner's attack damage by damageBoost when the victim holds any targetToken, and
 * queues a notification after the attack sequence.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class DealExtraDamageIfTargetHasTokenTalentEffect : AbstractTalentEffect
{
    public int damageBoost = 3;
    public TokenScriptableObject targetToken;
    public LocalizedString notificationContent;

    protected override async Task OnBeforeThisCreatureAttacks(DamageContext damageContext)
    {
        bool targetHasToken = false;

        // With damageBoost 3, a 4-damage attack on a creature holding the token becomes 7; the
        // loop stops at the first match.
        foreach (TokenInstance token in damageContext.victim.TokenInstances)
        {
            if (token.TokenData == targetToken)
            {
                targetHasToken = true;
                break;
            }
        }

        if (targetHasToken)
        {
            damageContext.damageValue += damageBoost;
            await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent,false);
        }
    }
}
