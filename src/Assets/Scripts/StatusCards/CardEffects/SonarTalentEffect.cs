/*
 * Blocks the talents of the creature opposing the owner while the owner is on the board. If that
 * opposing creature also has this same talent, neither one blocks the other.
 */
using System.Collections.Generic;

public class SonarTalentEffect : AbstractTalentEffect, ITalentBlockerModifier
{
    void ITalentBlockerModifier.ModifyTalentBlockers(TalentInstance talent, List<IEffectSource> talentBlockers)
    {
        // A null player state counts as being off the board, because the null-conditional result
        // is not true.
        if (TalentOwner == null || TalentOwnerPlayerState?.IsCreatureOnTheBoard(TalentOwner) != true)
        {
            return;
        }

        if (DoesOpposingEnemyHaveSonar())
        {
            return;
        }
        
        if (GetOpposingEnemyTalents().Contains(talent))
        {
            talentBlockers.Add(this.TalentInstance);
        }
    }
    
    private TalentInstance GetOpposingEnemySonar()
    {
        foreach (TalentInstance talent in GetOpposingEnemyTalents())
        {
            if (talent.TalentData == this.TalentInstance.TalentData)
            {
                return talent;
            }
        }

        return null;
    }
    
    private bool DoesOpposingEnemyHaveSonar()
    {
        return GetOpposingEnemySonar() != null;
    }
    
    private List<TalentInstance> GetOpposingEnemyTalents()
    {
        // Returns an empty list when there is no opposing creature.
        return this.BattleState.GetOpposingCreature(TalentOwner)?.TalentInstances ?? new List<TalentInstance>();
    }
}
