/*
 * When its owner is placed, this talent deals fixed damage without an attack animation to the
 * creature opposite. It can also apply a token to that creature, with a turn limit if one is
 * configured.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class AmbusherTalentEffect : AbstractTalentEffect
{
    public int damage = 1;
    public LocalizedString notificationContent;
    public bool applyToken;
    public int tokenAmount = 1;
    public TokenScriptableObject tokenData;
    public bool limitedNumberOfTurns;
    public int numberOfTurns;

    protected override int GetOnPlacedPriority()
    {
        return -5;
    }

    protected override async Task OnThisCreaturePlayed()
    {
        CreatureInstance opposingCreature = BattleState.GetOpposingCreature(TalentOwner);
        // With no opposing creature, no message, damage or token is produced.
        if (opposingCreature == null)
        {
            return;
        }

        await EffectsAPI.ShowDialogueMessage(notificationContent);

        await EffectsAPI.DamageCreatureWithoutAttackAnimation(opposingCreature, damage);
        TokenInstance.TokenSettings settings = new TokenInstance.TokenSettings();
        if (applyToken)
        {
            // When the limit is off, NumberOfTurnsLeft keeps whatever default TokenSettings holds.
            if (limitedNumberOfTurns)
            {
                settings.NumberOfTurnsLeft = numberOfTurns;
            }
            settings.Amount = tokenAmount;
            await EffectsAPI.AddToken(opposingCreature, tokenData, settings);
        }
    }
}
