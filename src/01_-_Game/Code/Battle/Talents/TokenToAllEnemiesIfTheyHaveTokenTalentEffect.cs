/*
 * Gives enemies of the owner a situational tokenToInflict whose size depends on how much
 * tokenToFind they carry. OnUpdate recomputes a count for each enemy, or only for the opposing
 * enemy, and caches it by creature UniqueId. The count is either the summed amount of tokenToFind
 * stacks or a fixed amount when any is present. ModifyOtherCreatureTokens later reads that cache
 * when another creature's tokens are built, so the added token reflects the last update.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class TokenToAllEnemiesIfTheyHaveTokenTalentEffect : AbstractTalentEffect
{
    public TokenScriptableObject tokenToInflict;
    public TokenScriptableObject tokenToFind;
    public bool applyFixedAmountOfToken = false;
    public int amount = 1;
    public bool onlyApplyTokenToOpposingEnemyInstead;

    [SerializeField]
    private Dictionary<string, int> creatureSpeedMaluses = new Dictionary<string, int>();

    protected override void ModifyOtherCreatureTokens(CreatureInstance creature, ref List<TokenInstance> tokenInstances)
    {
        var enemies = EffectsAPI.GetCreatureEnemies(TalentOwner);

        if (enemies.Count == 0 ||
            !enemies.Contains(creature))
            return; //These modifications apply only to enemies

        // Rebuilt if null so the lookups below do not throw. A fresh dictionary has no entries, so
        // the next check returns.
        if (creatureSpeedMaluses == null)
            creatureSpeedMaluses = new Dictionary<string, int>();

        if (!creatureSpeedMaluses.ContainsKey(creature.UniqueId))
            return;

        // A count of zero, meaning the enemy has no tokenToFind, adds nothing.
        if (creatureSpeedMaluses[creature.UniqueId] < 1)
            return;

        // In opposing-only mode, cached counts for other enemies are ignored, even if they remain
        // from an earlier mode.
        if (onlyApplyTokenToOpposingEnemyInstead && creature != EffectsAPI.GetOpposingEnemy(TalentOwner))
            return;

        var modifiedResolveToken = EffectsAPI.GenerateSituationalToken(creature, tokenToInflict, creatureSpeedMaluses[creature.UniqueId]);
        tokenInstances.Add(modifiedResolveToken);
    }

    protected override Task OnUpdate()
    {
        List<CreatureInstance> enemies;

        if(!onlyApplyTokenToOpposingEnemyInstead)
        {
            enemies = EffectsAPI.GetCreatureEnemies(TalentOwner);
        }
        else
        {
            enemies = new List<CreatureInstance>();
            enemies.Add(EffectsAPI.GetOpposingEnemy(TalentOwner));
        }

        foreach (var creature in enemies)
        {
            if (creature != null)
            {
                var numberOfTokens = GetNumberOfTokensToApply(creature);

                if (creatureSpeedMaluses.ContainsKey(creature.UniqueId))
                {
                    creatureSpeedMaluses[creature.UniqueId] = numberOfTokens;
                }
                else
                {
                    creatureSpeedMaluses.Add(creature.UniqueId, numberOfTokens);
                }
            }
        }
        return Task.CompletedTask;
    }

    private int GetNumberOfTokensToApply(CreatureInstance creature)
    {
        if (creature == null)
            return 0;

        int numberToApply = 0;

        var tokenStacks = creature.TokenInstances.FindAll(x => x.TokenData == tokenToFind);

        // The fixed mode ignores stack sizes: any tokenToFind gives amount, 1 by default.
        // Otherwise stacks of 2 and 3 give 5.
        if (applyFixedAmountOfToken)
        {
            if (EffectsAPI.HasToken(creature, tokenToFind))
            {
                return amount;
            }
            else
                return 0;
        }

        foreach (var token in tokenStacks)
            numberToApply += token.Amount;

        return numberToApply;
    }
}
