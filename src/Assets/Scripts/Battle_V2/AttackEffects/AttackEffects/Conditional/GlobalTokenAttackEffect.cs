/*
 * Gathers the owner's allies, its enemies and the owner itself, each only if its flag is set.
 * Every gathered creature gets token1 and, if enabled, token2, all with one shared turn limit. The
 * owner can then also be given sleepToken.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class GlobalTokenAttackEffect : AbstractAttackEffect
{
    public TokenScriptableObject token1;
    public bool useToken2;
    public TokenScriptableObject token2;
    public int amount1 = 1;
    public int amount2 = 1;
    public bool targetAllies = true;
    public bool targetEnemies = true;
    public bool targetSelf = false;

    public bool fallAsleepAfterUse;
    public TokenScriptableObject sleepToken;

    public bool limitedNumberOfTurns;
    public int numberOfTurns;
    protected override async Task OnUseAttack()
    {
        var creatures = new List<CreatureInstance>();
        if (targetAllies)
        {
            creatures.AddRange(EffectsAPI.GetCreatureAllies(AttackOwner));
        }
        
        if (targetEnemies)
        {
            creatures.AddRange(EffectsAPI.GetCreatureEnemies(AttackOwner));
        }
        
        if (targetSelf)
        {
            creatures.Add(AttackOwner);
        }
        
        // With no creatures gathered, no animation, token or sleep token is applied.
        if (creatures.Count == 0) return;
        
        await PlayStatusAttackAnimation(true);

        var settings = new TokenInstance.TokenSettings();

        if (limitedNumberOfTurns)
        {
            settings.NumberOfTurnsLeft = numberOfTurns;
        }
        
        foreach (var creature in creatures)
        {
            // Amount is rewritten before each call because the same settings object serves both
            // tokens.
            settings.Amount = amount1;
            await EffectsAPI.AddToken(creature, token1, settings);

            if (useToken2)
            {
                settings.Amount = amount2;
                await EffectsAPI.AddToken(creature, token2, settings);
            }
        }

        if (fallAsleepAfterUse)
        {
            // Reuses the settings, so the sleep token gets the last Amount written (amount2 when
            // useToken2 is set, otherwise amount1) and the same turn limit.
            await EffectsAPI.AddToken(AttackOwner, sleepToken, settings);
        }
    }
}
