/*
 * Edits a creature's talent list in place, or swaps it through ref.
 */
using System.Collections.Generic;

public interface ITalentModifier
{
    void ModifyTalent(CreatureInstance creature, ref List<TalentInstance> talentInstances);
}
