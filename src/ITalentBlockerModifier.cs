/*
 * Edits the list of sources that block a talent.
 */
using System.Collections.Generic;

public interface ITalentBlockerModifier
{
    void ModifyTalentBlockers(TalentInstance talent, List<IEffectSource> talentBlockers);
}
