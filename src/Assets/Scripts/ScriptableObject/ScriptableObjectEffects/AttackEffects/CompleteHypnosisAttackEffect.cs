/*
 * Using the attack only plays the status animation and sets shouldClone. OnEndTurn, at priority
 * -20, then puts a temporary copy in each empty allied slot, shuffles the owner and its copies
 * across the slots, and clears the flag. Each copy carries cloneToken and the owner's current
 * health. After an undo, the non-temporary owner reshuffles when copies are on the board and the
 * undone state shows the team took damage.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

// This effect clones the user into the empty allied slots. Subsequent use of this effect cause shuffling of the user and its clones
public class CompleteHypnosisAttackEffect : AbstractAttackEffect
{
    public TokenScriptableObject cloneToken;
    public LocalizedString beforeMessage;
    public LocalizedString afterMessage;
    public LocalizedString undoMessage;

    private bool shouldClone;

    /// <summary>
    /// Copies are recognised by the owner's own CreatureData, so any ally of the same creature data
    /// matches.
    /// </summary>
    private CreatureScriptableObject CreatureToSummon => AttackOwner.CreatureData;

    protected override async Task OnUseAttack()
    {
        await PlayStatusAttackAnimation();

        shouldClone = true;

        await EffectsAPI.ShowDialogueMessage(beforeMessage);
    }

    protected override int GetEndTurnPriority()
    {
        return -20;
    }

    protected override async Task OnEndTurn()
    {
        if (!shouldClone)
        {
            return;
        }
        await PlayStatusAttackAnimation();

        BattleManager battleManager = AttackOwnerPlayerState.BattleState.BattleManager;
        BattlePosition attackOwnerPosition = EffectsAPI.GetCreatureBattlePosition(AttackOwner);

        var alliedPositions = EffectsAPI.GetAlliedPositions(attackOwnerPosition);

        foreach (var position in alliedPositions)
        {
            // Only empty slots get a copy; occupied allied slots are left as they are.
            if (position.GetCreature() == null)
            {
                var summonedCreatureInstance = EffectsAPI.GenerateTemporaryCreature(AttackOwner);
                await EffectsAPI.AddToken(summonedCreatureInstance, cloneToken);
                // Health is copied from the owner's current health, not its maximum, after the
                // token is added.
                summonedCreatureInstance.CurrentHealth = AttackOwner.CurrentHealth;
                await battleManager.PlaceCardToBoard(
                    AttackOwnerPlayerState,
                    summonedCreatureInstance,
                    position.slotId
                );
            }
        }

        // The copies just placed are now allies of the owner, so they take part in the shuffle.
        await ShuffleClonePositions();

        shouldClone = false;

        await EffectsAPI.ShowDialogueMessage(afterMessage);
    }

    protected override async Task OnUndo()
    {
        // Three guards must all pass: copies are present, the owner is non-temporary, and the
        // undone snapshot shows damage. If copies carry this effect, the non-temporary check keeps
        // them from reacting.
        if (!AreClonesOnTheBoard())
            return;

        if (AttackOwner.IsTemporary)
            return;

        if (!HasSufferedDamageBeforeUndo())
            return;

        await EffectsAPI.ShowDialogueMessageWithName(undoMessage, AttackOwner.CreatureName);

        await ShuffleClonePositions();
    }

    private bool AreClonesOnTheBoard()
    {
        return EffectsAPI
            .GetCreatureAllies(AttackOwner)
            .Any(x => x.IsTemporary && x.CreatureData == CreatureToSummon);
    }

    private bool HasSufferedDamageBeforeUndo()
    {
        BattleState.BattleStateSnapshot snapshot;
        // TryPeek reads the next entry without removing it. With no entry, snapshot stays null and
        // the method returns false.
        BattleState.BattleManager.UndidBattleStateSnapshots.TryPeek(out snapshot);

        if (snapshot == null)
            return false;

        // Selects the snapshot for the side the owner belongs to.
        var playerStateSnapshot = AttackOwner.IsPlayer2Creature
            ? snapshot.Player2StateSnapshot
            : snapshot.Player1StateSnapshot;

        var myTeam = new System.Collections.Generic.List<CreatureInstance> { AttackOwner };
        myTeam.AddRange(
            EffectsAPI
                .GetCreatureAllies(AttackOwner)
                .Where(x => x.IsTemporary && x.CreatureData == CreatureToSummon)
        );

        foreach (CreatureInstance creature in myTeam)
        {
            playerStateSnapshot.creatureSnapshots.TryGetValue(
                creature,
                out CreatureInstance.CreatureInstanceSnapshot creatureSnapshot
            );
            // Less health in the snapshot than now means the undone step had damaged the team, for
            // example 2 there and 5 now. Creatures missing from the snapshot are skipped.
            if (
                creatureSnapshot != null
                && creatureSnapshot.CurrentHealth < creature.CurrentHealth
            )
                return true;
        }

        return false;
    }

    private async Task ShuffleClonePositions()
    {
        BattlePosition attackOwnerPosition = EffectsAPI.GetCreatureBattlePosition(AttackOwner);

        // Unlike AreClonesOnTheBoard, this does not require IsTemporary, so every ally with the
        // same creature data is moved.
        var creaturesToDisplace = EffectsAPI
            .GetCreatureAllies(AttackOwner)
            .Where(x => x.CreatureData == CreatureToSummon)
            .ToList();

        creaturesToDisplace.Add(AttackOwner);

        var positionsToUse = EffectsAPI.GetAlliedPositions(attackOwnerPosition);
        positionsToUse.Add(attackOwnerPosition);

        // Each position draws a random remaining creature and removes it from the pool, so no
        // creature is placed twice. With three slots, the draws are from 3, then 2, then 1.
        foreach (BattlePosition positionToUse in positionsToUse)
        {
            // The int overload of Random.Range excludes its upper bound, so the index stays inside
            // the list.
            var randomIndex = Random.Range(0, creaturesToDisplace.Count);
            var creatureToDisplace = creaturesToDisplace[randomIndex];
            await EffectsAPI.MoveCardToOtherSlot(creatureToDisplace, positionToUse.slotId, true);
            creaturesToDisplace.Remove(creatureToDisplace);
        }
    }

    /// <summary>
    /// For a non-temporary owner, moves the allies on either side of the slot-1 creature toward the
    /// owner's neighbouring slots twice, then waits 500 ms. Any exception is logged rather than
    /// thrown.
    /// </summary>
    private async Task VisualShuffle()
    {
        if (AttackOwner.IsTemporary)
            return;

        int shuffleRepeats = 2;

        List<CreatureInstance> team = EffectsAPI.GetCreatureAllies(AttackOwner);
        team.Add(AttackOwner);

        try
        {
            // Show odd order
            CreatureInstance creatureInTheCenter = team.Find(c =>
                EffectsAPI.GetCreatureBattlePosition(c).slotId == 1
            );
            for (int i = 0; i < shuffleRepeats; i++)
            {
                var creatureOnTheLeft = EffectsAPI.GetAllyOnTheLeft(creatureInTheCenter);
                var creatureOnTheRight = EffectsAPI.GetAllyOnTheRight(creatureInTheCenter);

                // This move is not awaited, so it runs alongside the awaited move below.
                EffectsAPI.MoveCardToOtherSlot(
                    creatureOnTheLeft,
                    EffectsAPI.GetCreatureBattlePosition(AttackOwner).slotId + 1,
                    false
                );
                await EffectsAPI.MoveCardToOtherSlot(
                    creatureOnTheRight,
                    EffectsAPI.GetCreatureBattlePosition(AttackOwner).slotId - 1,
                    false
                );
            }

            await UniTask.Delay(500);
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Error during visual shuffle: {e} {e.StackTrace}");
        }
    }
}
