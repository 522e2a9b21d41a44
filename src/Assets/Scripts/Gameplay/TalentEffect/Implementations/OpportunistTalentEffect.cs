/*
 * When the owner attacks a target carrying any negative token, adds damageBoost to that hit before
 * it resolves and queues a message.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

using Cysharp.Threading.Tasks;

public class OpportunistTalentEffect : AbstractTalentEffect
{
    public int damageBoost = 3;
    public LocalizedString notificationContent;

    protected override async Task OnBeforeThisCreatureAttacks(DamageContext damageContext)
    {
        bool hasModifier = false;
        foreach (TokenInstance token in damageContext.victim.TokenInstances)
        {
            // One negative token is enough; the number of such tokens does not change the boost.
            if (token.TokenType == TokenScriptableObject.TokenTypeEnum.Negative)
            {
                hasModifier = true;
                break;
            }
        }

        if (hasModifier)
        {
            // The change is made to the shared damage context before damage is applied, so it
            // changes this hit only.
            damageContext.damageValue += damageBoost;
            await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent, true);
        }
    }
}
