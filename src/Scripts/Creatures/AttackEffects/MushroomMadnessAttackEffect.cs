/*
 * Strips the owner's non-situational negative tokens, then attacks once plus once more for each
 * token removed.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class MushroomMadnessAttackEffect : AbstractAttackEffect
{
    public LocalizedString notificationContent;

    protected override async Task OnUseAttack()
    {
        var negativeStatusEffects = AttackOwner.TokenInstances.FindAll(token => token.TokenData.TokenType == TokenScriptableObject.TokenTypeEnum.Negative);

        if (negativeStatusEffects.Count > 0)
        {
            // The animation plays when any negative token is present, even if every one of them is
            // situational and none gets removed.
            await PlayStatusAttackAnimation(true);
        }

        int numberOfRemovedStatusEffects = 0;
        foreach (var token in negativeStatusEffects)
        {
            if (token.IsSituational)
                continue;

            var result = await EffectsAPI.RemoveTokenInstance(AttackOwner, token);
            if (result != null)
            {
                // The removed amount is added rather than counting one per instance, so an
                // instance holding 2 adds two extra hits.
                numberOfRemovedStatusEffects += result.AmountOfTokensRemoved;
            }
        }

        if (numberOfRemovedStatusEffects > 0)
        {
            EffectsAPI.SetLocalizedStringVariable(notificationContent, "number_of_removed_effects", numberOfRemovedStatusEffects.ToString());
            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }

        await base.OnUseAttack();

        // Removing 2 tokens gives three base attacks in total: the one above plus two here.
        for (int i = 0; i < numberOfRemovedStatusEffects; i++)
        {
            await base.OnUseAttack();
        }
    }
}
