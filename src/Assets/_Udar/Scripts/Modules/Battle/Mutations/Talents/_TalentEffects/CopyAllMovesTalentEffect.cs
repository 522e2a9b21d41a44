/*
 * When placed, copies attacks from every other creature on the board with DangerLevel 4 or lower,
 * skipping attacks whose AttackData the owner already has. Each copy is cloned and refreshed for
 * the owner. The copies are then handed to the GiveMoveTokenEffect of a moveGiverToken added to
 * the owner.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class CopyAllMovesTalentEffect : AbstractTalentEffect
{
    [SerializeField]
    private TokenScriptableObject moveGiverToken;
    public LocalizedString notificationContent;

    protected override async Task OnThisCreaturePlayed()
    {
        List<AttackInstance> copiedAttackInstances = new List<AttackInstance>();

        var allCardsOnBoard = EffectsAPI.GetAllCreaturesOnBoard();
        allCardsOnBoard.Remove(TalentOwner);

        if (allCardsOnBoard.Count == 0)
        {
            return;
        }

        List<AttackInstance> allAttacksToCopy = new List<AttackInstance>();

        foreach (CreatureInstance creature in allCardsOnBoard)
        {
            if (creature.DangerLevel <= 4)
            {
                allAttacksToCopy.AddRange(creature.AttackInstances);
            }
        }

        foreach (var attack in allAttacksToCopy)
        {
            //if already has attack, don't copy
            if (TalentOwner.AttackInstances.Any(x => x.AttackData == attack.AttackData))
            {
                continue;
            }

            var clone = attack.Clone();
            clone.RefreshAttackProperties(TalentOwner);

            copiedAttackInstances.Add(clone);
        }

        // The message depends on attacks found, not attacks copied. AddMoveGiverToken adds no
        // token when no candidate was copied.
        if (allAttacksToCopy.Count > 0)
        {
            await EffectsAPI.ShowDialogueMessage(notificationContent);
            await AddMoveGiverToken(copiedAttackInstances);
        }
    }

    private async Task AddMoveGiverToken(List<AttackInstance> copiedAttacks)
    {
        if (copiedAttacks.Count == 0)
        {
            return;
        }

        TokenResult tokenResult = await EffectsAPI.AddToken(TalentOwner, moveGiverToken);

        // The first added token is cast to GiveMoveTokenEffect and given a fresh list of the
        // copies. A failed cast or an empty result is logged rather than thrown.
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
