/*
 * Gives a token to every creature adjacent to the attacker after the move's own effect. A normal
 * move damages the target first, while a status move only animates. One settings object, built up
 * front, is used for every token added.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class ApplyTokenToAdjacentAlliesAttackEffect : AbstractAttackEffect
{
    public VfxDataScriptableObject vfxOnAdjacentCreatures;

    public TokenScriptableObject tokenData;
    public int tokenAmount = 1;
    public bool limitedNumberOfTurns;
    public int numberOfTurns;

    protected override async Task OnUseAttack()
    {
        // Adjacency is taken before the move resolves, so the list reflects the board as it was
        // when the move began.
        List<CreatureInstance> allCreatures = EffectsAPI.GetAllCreaturesOnBoard();

        List<CreatureInstance> tokenTargets = new List<CreatureInstance>();
        foreach (CreatureInstance creature in allCreatures)
        {
            // The attacker itself is excluded, so only its neighbours get the token.
            if (EffectsAPI.AreCreaturesAdjacent(AttackOwner, creature) && creature != AttackOwner && creature != null)
            {
                tokenTargets.Add(creature);
            }
        }

        TokenInstance.TokenSettings tokenSettings = new TokenInstance.TokenSettings();
        // Without limitedNumberOfTurns, NumberOfTurnsLeft keeps the TokenSettings default.
        if (limitedNumberOfTurns)
        {
            tokenSettings.NumberOfTurnsLeft = numberOfTurns;
        }

        tokenSettings.Amount = tokenAmount;

        // A move type other than Normal or Status neither damages nor animates, but the tokens are
        // still applied.
        if (AttackInstance.MoveType == AttackScriptableObject.AttackType.Normal)
        {
            await base.OnUseAttack();
        }
        else if (AttackInstance.MoveType == AttackScriptableObject.AttackType.Status)
        {
            await PlayStatusAttackAnimation();
        }


        foreach (CreatureInstance creature in tokenTargets)
        {
            // Each creature gets the token and then the visual effect, one after another.
            await EffectsAPI.AddToken(creature, tokenData, tokenSettings);
            EffectsAPI.PlayVfx(vfxOnAdjacentCreatures, creature);
        }

        tokenTargets.Clear();
    }
}
