/*
 * When the owner is placed, damages the creature opposite by the summed amounts of its negative
 * tokens, without an attack animation.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class DamageBasedOnNegativeTokensWhenPlacedTalentEffect : AbstractTalentEffect
{
    public LocalizedString notificationContent;

    protected override int GetOnPlacedPriority()
    {
        return -10;
    }
    protected override async Task OnThisCreaturePlayed()
    {
        CreatureInstance opposingCreature = BattleState.GetOpposingCreature(TalentOwner);
        if (opposingCreature == null)
        {
            return;
        }

        // The flag, not the sum, decides the branch, so negative tokens totalling 0 still show the
        // message and deal 0 damage.
        bool isThereANegativeToken = false;
        int damageToDo = 0;

        foreach (var token in opposingCreature.TokenInstances)
        {
            if (token.TokenType == TokenScriptableObject.TokenTypeEnum.Negative)
            {
                isThereANegativeToken = true;
                // Negative tokens with amounts 2 and 3 deal 5 damage. With no negative token,
                // nothing is shown or dealt.
                damageToDo += token.Amount;
            }
        }

        if (isThereANegativeToken)
        {
            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }
        else
        {
            return;
        }

        await EffectsAPI.DamageCreatureWithoutAttackAnimation(opposingCreature, damageToDo);
    }
}
