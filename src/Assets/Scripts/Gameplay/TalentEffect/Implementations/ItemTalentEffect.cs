/*
 * Gives the player items when one chosen event happens to the talent owner: being played, killing
 * a target, dying, or retreating. Each event hook passes its own condition to GenerateItem, and
 * only the one matching the configured gainItemCondition goes on. Corpse items that are produced
 * are tied to the owner, and each one takes longer to revive than the one before, because of a
 * counter that survives serialization.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

using Cysharp.Threading.Tasks;

public class ItemTalentEffect : AbstractTalentEffect
{
    public ItemScriptableObject item;
    public int itemAmount = 1;
    public GainItemCondition gainItemCondition;
    public LocalizedString notificationContent;

    /// <summary>
    /// Counts the items made so far. It is never reset here, so the revive delay keeps growing
    /// across every trigger of this talent.
    /// </summary>
    [SerializeField, HideInInspector]
    private int numberOfTimesUsed;

    public enum GainItemCondition
    {
        OnPlay,
        OnKill,
        OnDeath,
        OnRetreat,
    }

    protected override async Task OnBeforeRetreatThisCreature()
    {
        await GenerateItem(GainItemCondition.OnRetreat);
    }

    protected override async Task OnThisCreaturePlayed()
    {
        await GenerateItem(GainItemCondition.OnPlay);
    }

    protected override async Task OnThisCreatureKilledTarget(CreatureInstance killedCreature, DamageContext damageContext)
    {
        await GenerateItem(GainItemCondition.OnKill);
    }

    protected override async Task OnBeforeThisCreatureDies(DamageContext coupDeGrace)
    {
        await GenerateItem(GainItemCondition.OnDeath);
    }

    private async Task GenerateItem(GainItemCondition condition)
    {
        if (gainItemCondition != condition)
        {
            return;
        }

        // The message is shown only for creatures that are not player 2's, but items are added
        // either way.
        if (!TalentOwner.IsPlayer2Creature)
        {
            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }

        for (int i = 0; i < itemAmount; i++)
        {
            // If AddItem returns null, the null-conditional leaves the corpse cast null and the
            // setup below is skipped.
            ItemInstance newItem = await EffectsAPI.AddItem(item);

            WeeperCorpseItemEffect weeperCorpseItemEffect = newItem?.ItemEffect as WeeperCorpseItemEffect;
            if (weeperCorpseItemEffect != null)
            {
                // Example: with a base of 2 turns to revive, the first corpse gets 2, the second
                // 3, the third 4, because numberOfTimesUsed is added before it is incremented.
                weeperCorpseItemEffect.InitializeCorpse(TalentOwner, weeperCorpseItemEffect.numberOfTurnsToRevive + numberOfTimesUsed);
            }

            numberOfTimesUsed++;
        }
    }
}
