/*
 * Affects each enemy that has the configured poison token. Each such enemy either gains the
 * configured token or takes damage.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;

public class NanoToxinAttackEffect : AbstractAttackEffect
{
    public int damage = 5;

    public bool inflictToken;
    public TokenScriptableObject token;
    public int tokenAmount;
    public bool limitedNumberOfTurns;
    public int numberOfTurns;

    protected override async Task OnUseAttack()
    {
        List<CreatureInstance> allEnemies = EffectsAPI.GetCreatureEnemies(AttackOwner);
        await PlayStatusAttackAnimation(true);
        foreach (var target in allEnemies)
        {
            if (target.TokenInstances.Exists(tokenInstance => tokenInstance.TokenData == ConstantsManager.BattleConfig.poisonToken))
            {
                // In token mode, the continue skips the damage, so an enemy never gets both.
                if (inflictToken)
                {
                    TokenInstance.TokenSettings settings = new TokenInstance.TokenSettings();

                    if (limitedNumberOfTurns) settings.NumberOfTurnsLeft = numberOfTurns;

                    settings.Amount = tokenAmount;
                    await EffectsAPI.AddToken(target, token, settings);
                    continue;
                }
                await EffectsAPI.DamageCreatureWithoutAttackAnimation(target, damage);
            }
        }
        // This 300 ms pause after all enemies are handled lets the effects play out before the
        // attack finishes.
        await UniTask.Delay(300);
    }
}
