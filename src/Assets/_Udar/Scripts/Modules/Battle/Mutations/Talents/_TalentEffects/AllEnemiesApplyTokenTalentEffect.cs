/*
 * Adds a situational token of a configured type and amount to each enemy of the talent owner when
 * that enemy's tokens are computed. When onlyEnemiesThatHaveZeroSpeed is set, only enemies held in
 * enemiesWithZeroSpeed qualify. OnUpdate keeps that list in step with each enemy's current speed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class AllEnemiesApplyTokenTalentEffect : AbstractTalentEffect, IUpdateTrigger
{
    public TokenScriptableObject tokenToApply;
    public int amount = 1;
    public bool onlyEnemiesThatHaveZeroSpeed = false;

    /// <summary>
    /// Filled and pruned only by OnUpdate, and only while the zero-speed restriction is on.
    /// </summary>
    [SerializeField] List<CreatureInstance> enemiesWithZeroSpeed = new List<CreatureInstance>();

    protected override void ModifyOtherCreatureTokens(CreatureInstance creature, ref List<TokenInstance> tokenInstances)
    {
        var enemies = EffectsAPI.GetCreatureEnemies(TalentOwner);

        if (enemies.Count == 0)
        {
            return;
        }

        // The creature whose tokens are being built must be one of the owner's current enemies.
        if (!enemies.Contains(creature))
        {
            return;
        }

        if (onlyEnemiesThatHaveZeroSpeed & !enemiesWithZeroSpeed.Contains(creature))
        {
            return;
        }

        var token = EffectsAPI.GenerateSituationalToken(creature, tokenToApply, amount);

        tokenInstances.Add(token);
    }

    protected override Task OnUpdate()
    {

        if (!onlyEnemiesThatHaveZeroSpeed)
        {
            return Task.CompletedTask;
        }

        var enemies = EffectsAPI.GetCreatureEnemies(TalentOwner);

        foreach (var enemy in enemies)
        {
            // A tracked enemy is dropped once its speed is no longer zero, and an untracked one is
            // added when its speed is zero, so each enemy appears at most once.
            if (enemiesWithZeroSpeed.Contains(enemy))
            {
                if (enemy.Speed != 0)
                {
                    enemiesWithZeroSpeed.Remove(enemy);
                }

                continue;
            }

            if (enemy.Speed == 0)
            {
                enemiesWithZeroSpeed.Add(enemy);
            }
        }

        return Task.CompletedTask;
    }

}
