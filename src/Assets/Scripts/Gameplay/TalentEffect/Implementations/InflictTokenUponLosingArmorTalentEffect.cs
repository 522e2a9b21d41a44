/*
 * Gives enemies a token whenever the talent owner loses armor from being damaged. The armor total
 * is read in the before-damage hook and stored in armorCount, then read again in the after-damage
 * hook, so the two hooks must run as a pair around the same hit. The difference between the two
 * totals sets how many tokens each enemy gets, unless a fixed amount is configured.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class InflictTokenUponLosingArmorTalentEffect : AbstractTalentEffect
{
    public VfxDataScriptableObject vfx;
    /// <summary>
    /// Token count given to each enemy when applyFixedAmountOfArmorInstead is set; otherwise the
    /// armor lost is used.
    /// </summary>
    public int amount = 1;
    public LocalizedString notificationContent;
    public TokenScriptableObject tokenToApply;

    /// <summary>
    /// Armor total recorded just before the hit, read by the after-damage hook to work out the
    /// loss.
    /// </summary>
    private int armorCount;
    private int armorLost;

    public bool applyFixedAmountOfArmorInstead;

    protected override Task OnBeforeThisCreatureGetsDamaged(DamageContext damageContext)
    {
        // Armor may be spread over several token instances, so every instance whose data is the
        // configured armor token is summed.
        IEnumerable<TokenInstance> filteredTokens = TalentOwner.TokenInstances.Where(token => token.TokenData == ConstantsManager.BattleConfig.armorToken);

        armorCount = filteredTokens.Aggregate(0, (totalArmor, armorToken) => totalArmor + armorToken.Amount);
        return Task.CompletedTask;
    }

    protected override async Task OnAfterThisCreatureGetsDamaged(DamageContext damageContext)
    {
        IEnumerable<TokenInstance> filteredTokens = TalentOwner.TokenInstances.Where(token => token.TokenData == ConstantsManager.BattleConfig.armorToken);

        // Example: 5 armor before the hit and 2 after gives armorLost 3, so each enemy receives 3
        // tokens.
        armorLost = armorCount - filteredTokens.Aggregate(0, (totalArmor, armorToken) => totalArmor + armorToken.Amount);

        // A hit that removed no armor, or that ended with more armor than before, gives nothing.
        if (armorLost <= 0)
        {
            return;
        }

        await EffectsAPI.ShowDialogueMessage(notificationContent);

        List<CreatureInstance> enemies = EffectsAPI.GetCreatureEnemies(TalentOwner);

        TokenInstance.TokenSettings tokenSettings = new TokenInstance.TokenSettings();
        tokenSettings.Amount = armorLost;
        if (applyFixedAmountOfArmorInstead)
        {
            tokenSettings.Amount = amount;
        }

        foreach (CreatureInstance enemy in enemies)
        {
            // Every enemy is given the token using the same settings object.
            await EffectsAPI.AddToken(enemy, tokenToApply, tokenSettings);
        }
    }
}
