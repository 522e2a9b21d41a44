/*
 * Fills slots vacated on the talent owner's side with a temporary tentacle creature. A death is
 * recorded in OnBeforeOtherCreatureDies together with the position the creature held. The summons
 * for deaths happen at end of turn after a short delay, while a retreat triggers a summon at once.
 * SummonTentacle skips the owner, existing tentacles, slots on the other side and slots already
 * filled.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class BurrowingTentaclesTalentEffect : AbstractTalentEffect
{
    public CreatureScriptableObject tentacle;

    [SerializeField]
    private Dictionary<string, BattlePosition> positionsBeforeTheyDie = new Dictionary<string, BattlePosition>();
    [SerializeField]
    private List<string> creaturesThatDiedThisTurn = new List<string>();
    public LocalizedString notificationContent;

    protected override Task OnThisCreaturePlayed()
    {
        // Placement resets both collections, so deaths recorded before the owner entered play are
        // not replayed.
        positionsBeforeTheyDie = new Dictionary<string, BattlePosition>();
        creaturesThatDiedThisTurn = new List<string>();
        return Task.CompletedTask;
    }

    protected override Task OnBeforeOtherCreatureDies(CreatureInstance deadCreature, DamageContext coupDeGrace)
    {
        // A repeated death of the same id overwrites the stored position with the latest one.
        if (!positionsBeforeTheyDie.ContainsKey(deadCreature.UniqueId))
        {
            positionsBeforeTheyDie.Add(deadCreature.UniqueId, BattleState.GetCreatureBattlePosition(deadCreature));
        }
        else
        {
            positionsBeforeTheyDie[deadCreature.UniqueId] = BattleState.GetCreatureBattlePosition(deadCreature);
        }

        creaturesThatDiedThisTurn ??= new List<string>();
        creaturesThatDiedThisTurn.Add(deadCreature.UniqueId);

        return Task.CompletedTask;
    }

    protected override async Task OnEndTurn()
    {
        //wait for dead creatures to be discarded
        await UniTask.Delay(300);

        foreach (var creatureId in creaturesThatDiedThisTurn)
        {
            // A missing key yields null here, which SummonTentacle logs and skips.
            BattlePosition formerPosition = positionsBeforeTheyDie.GetValueOrDefault(creatureId);
            // Each creature's errors are logged and the loop moves on, so one failure does not
            // stop the remaining summons.
            try
            {
                CreatureInstance deadCreature = EffectsAPI.GetCreatureById(creatureId);

                if (deadCreature == null)
                {
                    Debug.LogError("Burrowing tentacle could not find dead creature with id " + creatureId);
                    continue;
                }

                await SummonTentacle(deadCreature, formerPosition);

            }
            catch (System.Exception e)
            {
                Debug.LogError($"Burrowing tentacle error: {e}");
            }

        }

        // Cleared after the loop so the next turn starts with no pending deaths.
        positionsBeforeTheyDie.Clear();
        creaturesThatDiedThisTurn.Clear();
    }

    protected override async Task OnAfterRetreatOtherCreature(CreatureInstance creatureThatWasRetreated, BattlePosition formerPosition)
    {
        await SummonTentacle(creatureThatWasRetreated, formerPosition);
    }

    private async Task SummonTentacle(CreatureInstance creatureThatWillGetReplaced, BattlePosition formerPosition)
    {
        if (formerPosition == null)
        {
            Debug.LogError("Burrowing tentacle Former position is null");
            return;
        }
        if (creatureThatWillGetReplaced == TalentOwner)
        {
            return;
        }
        if (creatureThatWillGetReplaced.CreatureData == tentacle)
        {
            return;
        }

        // Execution continues only when the owner's side flag matches the slot's, meaning the
        // vacated slot is on the owner's side.
        bool isPlayer1Creature = !formerPosition.isPlayer1;

        if (TalentOwner.IsPlayer2Creature != isPlayer1Creature)
        {
            return;
        }

        // A slot that something else has already filled gets no tentacle.
        if (formerPosition.GetCreature() != null)
        {
            return;
        }

        CreatureInstance tentacleInstance = EffectsAPI.GenerateTemporaryCreature(this.tentacle, TalentOwnerPlayerState);

        await TalentOwnerPlayerState.BattleState.BattleManager.PlaceCardToBoard(TalentOwnerPlayerState, tentacleInstance, formerPosition.slotId);

        await EffectsAPI.ShowDialogueMessage(notificationContent);
    }
}
