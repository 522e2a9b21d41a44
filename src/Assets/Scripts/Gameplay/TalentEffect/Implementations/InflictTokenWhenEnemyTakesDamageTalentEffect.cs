/*
 * Whenever a creature other than the owner takes damage and that creature is one of the owner's
 * enemies, puts the configured token on it and queues a message for after the current attack
 * sequence.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

using Cysharp.Threading.Tasks;

public class InflictTokenWhenEnemyTakesDamageTalentEffect : AbstractTalentEffect
{
    public TokenScriptableObject token;
    public bool limitedNumberOfTurns;
    public int numberOfTurns;
    public LocalizedString notificationContent;

    protected override async Task OnAfterOtherCreatureGetsDamaged(DamageContext damageContext)
    {
        var enemies = EffectsAPI.GetCreatureEnemies(TalentOwner);

        TokenInstance.TokenSettings tokenSettings = new TokenInstance.TokenSettings();
        // If limitedNumberOfTurns is off, the turn count is left at the settings' default.
        if (limitedNumberOfTurns)
        {
            tokenSettings.NumberOfTurnsLeft = numberOfTurns;
        }

        // Damage to allies or neutral creatures is ignored. The damage value is not checked, so
        // the token is still added on a hit that dealt zero damage.
        if (enemies.Contains(damageContext.victim))
        {
            await EffectsAPI.AddToken(damageContext.victim, token, tokenSettings);

            await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent, true);
        }
    }
}
