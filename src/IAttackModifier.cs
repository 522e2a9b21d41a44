/*
 * Edits a creature's attack list in place, or replaces it through ref.
 */
using System.Collections.Generic;

public interface IAttackModifier
{
    void ModifyAttacks(CreatureInstance creature, ref List<AttackInstance> attackInstances);
}
