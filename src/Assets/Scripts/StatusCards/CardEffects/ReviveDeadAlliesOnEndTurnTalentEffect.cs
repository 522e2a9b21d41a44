/*
 * Revives allies that die. When an ally is about to die, a fresh copy with half its maximum health
 * is queued together with the dead creature's board position. At end of turn, each queued copy is
 * placed back into its slot if that slot is empty, and every queued entry is dropped after this
 * single attempt, whether or not it was placed.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class ReviveDeadAlliesOnEndTurnTalentEffect : AbstractTalentEffect
{
    public string surgeonName = "bob";
    
    public LocalizedString creatureResurrectedMessage;

    public LocalizedString prepareResurrectionDialogue;

    /// <summary>
    /// Maps a small integer key to a queued copy and the position it should return to.
    /// </summary>
    [SerializeField]
    private Dictionary<int, (CreatureInstance creature, BattlePosition slotId)> creaturesToResurrectAndSlotID = new();

    protected override async Task OnBeforeOtherCreatureDies(CreatureInstance deadCreature,
        DamageContext coupDeGrace)
    {
        if (!EffectsAPI.GetCreatureAllies(TalentOwner).Contains(deadCreature))
        {
            return;
        }
        
        
        CreatureInstance tempCreature = EffectsAPI.GenerateTemporaryCreature(deadCreature);
        
        tempCreature.ClearTokens();
        tempCreature.IsTemporary = false;
        
        // Rounds half up: a maximum health of 7 gives 3.5, which becomes 4.
        tempCreature.CurrentHealth = Mathf.CeilToInt(deadCreature.MaxHealth/2f);
        
        deadCreature.IsTemporary = true;

        // Finds the smallest unused key; for example, with keys 0 and 2 queued, i ends at 1.
        int i = 0;
        while (creaturesToResurrectAndSlotID.ContainsKey(i)) ++i;
        creaturesToResurrectAndSlotID.Add(i, (tempCreature, EffectsAPI.GetCreatureBattlePosition(deadCreature)));
        
        await EffectsAPI.ShowDialogueMessageWithName(prepareResurrectionDialogue, surgeonName);
    }

    protected override async Task OnEndTurn()
    {
        BattleManager battleManager = TalentOwnerPlayerState.BattleState.BattleManager;
        
        bool wasAnyCreatureResurrected = false;
        List<int> creaturesToRemove = new List<int>();
        foreach (var (id, (creature, slotId)) in creaturesToResurrectAndSlotID)
        {
            creaturesToRemove.Add(id);
            
            Debug.Log($"Resurrection Attempt on slot {slotId.slotId}with {creature.CardName}.");
            
            if (slotId.GetCreature() != null)
            {
                Debug.Log("Resurrection failed, another creature is in the target slot.");
                continue;
            }
            
            Debug.Log("Ressurect Now.");
            await battleManager.PlaceCardToBoard(TalentOwnerPlayerState, creature, slotId.slotId);
            wasAnyCreatureResurrected = true;
        }

        if (wasAnyCreatureResurrected)
        {
            await EffectsAPI.ShowDialogueMessage(creatureResurrectedMessage);
        }

        // Keys are removed after the loop because changing a dictionary while enumerating it
        // throws an exception.
        foreach (var creatureID in creaturesToRemove)
        {
            creaturesToResurrectAndSlotID.Remove(creatureID);
        }
    }

    /// <summary>
    /// Supplies -999 to the end-turn ordering, which decides when these resurrections run relative
    /// to other end-turn effects.
    /// </summary>
    protected override int GetEndTurnPriority()
    {
        return -999;
    }
}
