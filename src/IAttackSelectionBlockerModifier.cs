/*
 * Edits the list of sources that block an attack from being selected.
 */
using System.Collections.Generic;

public interface IAttackSelectionBlockerModifier
{
    void ModifyAttackSelectionBlockers(AttackInstance attack, List<IEffectSource> attackSelectionBlockers);
}
