/*
 * Gives each chosen creature a number of tokenToApply equal to its total count of TokenToCheck.
 * The targets are picked by targetType. The status animation plays once before the loop, and
 * creatures without any TokenToCheck are skipped.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

public class InflictTokenForEachTokenAttackEffect : AbstractAttackEffect
{
    public enum TargetType
    {
        AttackOwner,
        OwnerEnemies,
        OwnerAllies,
    }
    public TokenScriptableObject TokenToCheck;
    public TargetType targetType;
    public TokenScriptableObject tokenToApply;


    protected override async Task OnUseAttack()
    {
        List<CreatureInstance> targets = new();
        // OwnerAllies also includes the attack owner along with its allies. OwnerEnemies covers
        // only the enemies.
        if (targetType == TargetType.OwnerAllies)
        {
            targets.AddRange(EffectsAPI.GetCreatureAllies(AttackOwner));
            targets.Add(AttackOwner);
        }
        else if (targetType == TargetType.OwnerEnemies)
        {
            targets.AddRange(EffectsAPI.GetCreatureEnemies(AttackOwner));
        }
        else if (targetType == TargetType.AttackOwner)
        {
            targets.Add(AttackOwner);
        }
        await PlayStatusAttackAnimation(true);
        foreach (var creatureInstance in targets)
        {
            List<TokenInstance> tokenInstances = new List<TokenInstance>();
            // A creature can hold several instances of the checked token. Their amounts are summed
            // below, so instances with amounts 2 and 3 give 5 of tokenToApply.
            tokenInstances.AddRange(creatureInstance.TokenInstances.FindAll(token => token.TokenData == TokenToCheck));
            // Skipping here means no AddToken call is made when the amount would be zero.
            if (tokenInstances.Count == 0)
                continue;
            
            int totalNumberOfTokens = 0;
            foreach (var tokenInstance in tokenInstances)
            {
                totalNumberOfTokens += tokenInstance.Amount;
            }
            var tokenSettings = new TokenInstance.TokenSettings();
            tokenSettings.Amount = totalNumberOfTokens;
            await EffectsAPI.AddToken(creatureInstance, tokenToApply, tokenSettings);
        }
    }
}
