/*
 * After any other creature is damaged, gives it one of the configured token if it is an ally of
 * the talent owner, optionally limited to numberOfTurns, and queues a notification.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class BornInHeavenTalentEffect : AbstractTalentEffect
{
    public TokenScriptableObject token;
    public bool limitedNumberOfTurns;
    public int numberOfTurns = 1;

    public LocalizedString notificationContent;

    protected override async Task OnAfterOtherCreatureGetsDamaged(DamageContext damageContext)
    {
        await AddTokenToTargetIfEligible(damageContext.victim, 1);
    }

    private async Task AddTokenToTargetIfEligible(CreatureInstance target, int amount)
    {
        TokenInstance.TokenSettings settings = new TokenInstance.TokenSettings();
        if (limitedNumberOfTurns)
        {
            settings.NumberOfTurnsLeft = numberOfTurns;
        }
        settings.Amount = amount;

        var allies = EffectsAPI.GetCreatureAllies(TalentOwner);
        // Adding the owner lets the same containment check accept the owner itself.
        allies.Add(TalentOwner);

        if (!allies.Contains(target))
        {
            return;
        }

        await EffectsAPI.AddToken(target, token, settings);
        await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent,true);
    }
}
