/*
 * Attacks only enemies that hold requiredTargetToken. Each of them is hit once per token they
 * carry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine.Localization;

public class OnlyAttackCreaturesWithCertainTokenAttackEffect : AbstractAttackEffect
{
    public TokenScriptableObject requiredTargetToken;
    public LocalizedString messageIfAttackFails;
    bool requireTargetTokenForMultiHit = true;

    protected override async Task OnUseAttack()
    {
        List<CreatureInstance> enemyCreatures = EffectsAPI.GetCreatureEnemies(AttackOwner);
        List<CreatureInstance> creaturesWithToken = new List<CreatureInstance>();
        foreach (var creature in enemyCreatures)
        {
            if (EffectsAPI.HasToken(creature, requiredTargetToken))
            {
                creaturesWithToken.Add(creature);
            }
        }

        // When no enemy qualifies, the status animation plays and messageIfAttackFails is shown,
        // with no damage dealt.
        if (creaturesWithToken.Count == 0)
        {
            await PlayStatusAttackAnimation(true);
            await EffectsAPI.ShowDialogueMessage(messageIfAttackFails);
            return;
        }

        foreach (var target in creaturesWithToken)
        {
            int numberOfTargetTokens = 0;
            foreach (var token in target.TokenInstances.Where(x => x.TokenData == requiredTargetToken))
            {
                // Matching instances are summed, so an enemy with 3 tokens can take up to 3 hits.
                numberOfTargetTokens += token.Amount;
            }
            // The slot is read once before the hits, and every hit aims at that position.
            BattlePosition targetPosition = EffectsAPI.GetCreatureBattlePosition(target);
            for (int i = 0; i < numberOfTargetTokens; i++)
            {
                // Hits stop once the enemy's health reaches 0 or below, so no further hits go to
                // its position.
                if (target.CurrentHealth <= 0)
                {
                    break;
                }
                await DamageSlot(targetPosition, AttackInstance.AttackDamage);
            }
        }
    }
}
