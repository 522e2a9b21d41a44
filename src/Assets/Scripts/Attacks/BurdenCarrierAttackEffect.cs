/*
 * Runs a status move that takes every negative, non-situational token from each creature adjacent
 * to the attacker and gives copies of them to the attacker.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

public class BurdenCarrierAttackEffect : AbstractAttackEffect
{
    protected override async Task OnUseAttack()
    {
        List<CreatureInstance> allCreatures = EffectsAPI.GetAllCreaturesOnBoard();

        // Neighbours are collected before the animation, based on the board at the start of the
        // move.
        List<CreatureInstance> effectTargets = new List<CreatureInstance>();
        foreach (CreatureInstance creature in allCreatures)
        {
            if (EffectsAPI.AreCreaturesAdjacent(AttackOwner, creature) && creature != AttackOwner && creature != null)
            {
                effectTargets.Add(creature);
            }
        }

        await PlayStatusAttackAnimation();

        foreach (CreatureInstance target in effectTargets)
        {
            if (target != null)
            {
                // FindAll returns a separate list, so removing tokens from the creature does not
                // disturb the loop.
                List<TokenInstance> tokens = target.TokenInstances.FindAll(
                    token => token.TokenData.TokenType == TokenScriptableObject.TokenTypeEnum.Negative &&
                             !token.IsSituational);
                if (tokens.Count == 0) continue;
                foreach (TokenInstance token in tokens)
                {
                    await EffectsAPI.RemoveTokenInstance(target, token);
                    // Cloned settings keep the attacker's copy independent of the removed token.
                    await EffectsAPI.AddToken(AttackOwner, token.TokenData, token.Settings.Clone());
                }
            }
        }

        effectTargets.Clear();
    }
}
