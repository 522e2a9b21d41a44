/*
 * When the owner is played, every ally that qualifies is evolved into its SilverBeetle form with
 * the same share of health, and each original and evolved pair is recorded. When the battle ends
 * outside the board, the original is restored for each evolved creature that is still alive and
 * still held by its player, provided the original is no longer held. The restored original rejoins
 * that player's draw pile with equivalent health and takes over the evolved creature's mutations.
 * The record is emptied at battle start and again after restoration.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class EvolveAlliesTalentEffect : AbstractTalentEffect, IBattleEndOutsideOfBoard
{
    public LocalizedString evolveMessage;
    public CreatureScriptableObject silverBeetle;


    /// <summary>
    /// Each entry pairs the creature as it was before evolving with the creature it became.
    /// </summary>
    [HideInInspector]
    public List<(CreatureInstance original, CreatureInstance ascended)> ascendedCreatures =
    new List<(CreatureInstance original, CreatureInstance ascended)>();

    protected override Task OnBattleStart(BattleState battleState)
    {
        // The list is recreated if null, so the battle-end loop can always iterate it.
        if (ascendedCreatures == null)
        {
            ascendedCreatures = new List<(CreatureInstance original, CreatureInstance ascended)>();
        }
        else
        {
            ascendedCreatures.Clear();
        }

        return Task.CompletedTask;
    }

    Task IBattleEndOutsideOfBoard.OnBattleEndOutsideOfBoard(BattleState battleState)
    {
        // Refresh live references to the ascended creatures
        RefreshReferences();

        foreach ((CreatureInstance original, CreatureInstance ascended) in ascendedCreatures)
        {
            // If the ascended creature is still alive and still owned, while the original is not, restore the original
            if (ascended.CurrentHealth > 0 &&
                ascended.CurrentPlayerState.GetEverySingleOneCreature().Any(x => x.UniqueId == ascended.UniqueId) &&
                !ascended.CurrentPlayerState.GetEverySingleOneCreature().Any(x => x.UniqueId == original.UniqueId))
            {
                // Move to new player state
                original.CurrentPlayerState = ascended.CurrentPlayerState;
                // The restored original goes into the draw pile, not onto the board.
                ascended.CurrentPlayerState.DrawPile.Add(original);

                original.CurrentHealth = GetEquivalentHp(ascended, original);

                // Mutations are moved, not shared. Each one is removed from the evolved creature
                // and re-owned by the original, replacing whatever the original had.
                original.Mutations.Clear();
                // ToList takes a snapshot, so removing from ascended.Mutations inside the loop is
                // allowed.
                foreach (var mut in ascended.Mutations.ToList())
                {
                    original.Mutations.Add(mut);
                    ascended.Mutations.Remove(mut);
                    mut.RefreshMutationOwner(original);
                }
            }
        }

        ascendedCreatures.Clear();
        return Task.CompletedTask;
    }

    protected override async Task OnThisCreaturePlayed()
    {
        // Ascend allies that are not already ascended
        List<CreatureInstance> creatureAllies = EffectsAPI.GetCreatureAllies(TalentOwner);
        bool hasAscendedAnyCreature = false;

        foreach (var ally in creatureAllies)
        {
            // Allies whose SilverBeetle evolution result is the configured ascendedAbomination are
            // skipped.
            if (EffectsAPI.GetAscendedCreature(ally, EvolutionDatabaseScriptableObject.EvolutionType.SilverBeetle) == ConstantsManager.BattleConfig.ascendedAbomination)
            {
                continue; // Skip those already ascended
            }

            await Ascend(ally);
            hasAscendedAnyCreature = true;
        }

        if (hasAscendedAnyCreature)
        {
            await EffectsAPI.ShowDialogueMessage(evolveMessage);
            // The achievement unlocks only when the owner's creature data is the silverBeetle
            // asset.
            if (TalentOwner.CreatureData == silverBeetle)
            {
                AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.BeetleEvolution);
            }
        }
    }

    private async Task Ascend(CreatureInstance creatureToAscend)
    {
        // Evolve (ascend) the creature
        CreatureInstance ascend = await EffectsAPI.EvolveCreature(creatureToAscend, EvolutionDatabaseScriptableObject.EvolutionType.SilverBeetle, true);

        // Example: a creature at 10 of 20 health (50%) whose evolved form has 30 max health
        // arrives at ceil(15) = 15.
        ascend.CurrentHealth = GetEquivalentHp(creatureToAscend, ascend);

        // Track it for later restoration
        ascendedCreatures.Add((creatureToAscend, ascend));
    }

    /// <summary>
    /// Keeps the same health share across the swap. The clamp holds the result between 1 and the
    /// target's max, so even a source at 0 health arrives with 1.
    /// </summary>
    private int GetEquivalentHp(CreatureInstance creatureToAscend, CreatureInstance ascendedCreature)
    {
        // Get the percentage hp of this creature
        float percentageHealth = ((float)creatureToAscend.CurrentHealth / (float)creatureToAscend.MaxHealth);

        // Return the corresponding hp on the new creature
        return Mathf.Clamp(Mathf.CeilToInt(ascendedCreature.MaxHealth * percentageHealth), 1, ascendedCreature.MaxHealth);
    }

    /// <summary>
    /// Swaps each stored evolved creature for the live instance found by its unique id. When no
    /// instance is found, the old reference is kept.
    /// </summary>
    private void RefreshReferences()
    {
        for (int i = 0; i < ascendedCreatures.Count; i++)
        {
            var (original, ascended) = ascendedCreatures[i];
            var updatedAscended = EffectsAPI.GetCreatureById(ascended.UniqueId);
            if (updatedAscended != null)
            {
                ascendedCreatures[i] = (original, updatedAscended);
            }
        }
    }
}
