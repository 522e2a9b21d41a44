/*
 * Gives the owner one random move, first when it is played and again each end of turn, replacing
 * the move given before. The move is carried by a move-giver token, and its unique id is stored in
 * givenMoveId so that the token can be found and removed the next time. The random pick is seeded
 * from the owner's hash code and a generation counter, so each refresh uses a different seed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

using Cysharp.Threading.Tasks;

[System.Serializable]
public class OneiricTalentEffect : AbstractTalentEffect
{
    [SerializeField, HideInInspector]
    public int numberOfTimesWeGeneratedAMove = 0;
    [SerializeField, HideInInspector]
    private string givenMoveId = null;

    public LocalizedString notificationContent;

    protected override async Task OnThisCreaturePlayed()
    {
        await RefreshRandomAttackAndAddIt();
    }

    protected override async Task OnEndTurn()
    {
        await RefreshRandomAttackAndAddIt();
    }

    private async Task RefreshRandomAttackAndAddIt()
    {
        AttackScriptableObject randomAttack = GetRandomAttack();
        // Every refresh builds a new attack instance, so its UniqueId differs from the one held in
        // givenMoveId.
        AttackInstance newAttack = new(randomAttack, TalentOwner, true);

        // Incremented after the pick, so the pick used the previous count and the next pick gets a
        // new seed.
        numberOfTimesWeGeneratedAMove += 1;

        // The old token is removed before the new one is added; only the token holding the
        // previous move is taken off.
        await RemovePreviousGivenMove();
        await AddMoveGiverToken(new List<AttackInstance> { newAttack });
        // The id is recorded only after the token exists. If AddMoveGiverToken failed and logged,
        // the id still points to a move that is on no token.
        givenMoveId = newAttack.UniqueId;

        await EffectsAPI.ShowDialogueMessage(notificationContent);
    }

    private async Task RemovePreviousGivenMove()
    {
        if (givenMoveId == null)
        {
            return;
        }

        // Find the token with the matching given move
        List<TokenInstance> tokens = TalentOwner.TokenInstances.ToList();
        foreach (TokenInstance tokenInstance in tokens)
        {
            if (tokenInstance.TokenEffect is GiveMoveTokenEffect giveMoveToken)
            {
                // Find the attack with ID
                AttackInstance givenMove = giveMoveToken.AttackInstancesToAdd.FirstOrDefault(x => x.UniqueId == givenMoveId);
                if (givenMove != null)
                {
                    await EffectsAPI.RemoveTokenInstance(TalentOwner, tokenInstance);
                    break;
                }
            }
        }
        // Cleared even when no matching token was found, so a missing token does not block the
        // next refresh.
        givenMoveId = null;
    }

    private AttackScriptableObject GetRandomAttack()
    {
        // Example: an owner hash of 42 and a count of 3 give the seed string "423". The same owner
        // and count always pick the same attack.
        var seed = new SeededNumberGenerator(TalentOwner.GetHashCode().ToString() + numberOfTimesWeGeneratedAMove.ToString());
        // The pick is limited to attacks with a danger level in the range given by 1 and 4, and is
        // weighted by each attack's randomnessWeight.
        return ConstantsManager.AttackIndex.GetAttacksWithDangerLevelInRange(1, 4).GetRandomWeightedElementWithSeed(seed, x => x.randomnessWeight);
    }

    private async Task AddMoveGiverToken(List<AttackInstance> copiedAttacks)
    {
        if (copiedAttacks.Count == 0)
        {
            return;
        }

        TokenResult tokenResult = await EffectsAPI.AddToken(TalentOwner, ConstantsManager.BattleConfig.moveGiverToken);

        try
        {
            ((GiveMoveTokenEffect)tokenResult.TokensAdded[0].TokenEffect).AttackInstancesToAdd = new List<AttackInstance>(copiedAttacks);
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Error adding move giver: {e}");
        }
    }
}
