using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "BossDataIndex", menuName = "ScriptableObjects/Indexes/Boss Data Index")]
public class BossDataIndex : AbstractIndex<BossDataScriptableObject>
{
    public BossDataScriptableObject trueFinalBoss;

    public List<BossDataScriptableObject> GetBossesInOrder()
    {
        return objectList.Values.OrderBy(boss => boss.order).ToList();
    }

    // The boss that comes before this one in order, null for the first
    public BossDataScriptableObject GetPreviousBoss(BossDataScriptableObject boss)
    {
        List<BossDataScriptableObject> bosses = GetBossesInOrder();
        int index = bosses.IndexOf(boss);
        return index > 0 ? bosses[index - 1] : null;
    }

    // The order of the boss the creature is, else of the first boss fight it is in, else after all bosses
    public int GetBossCreatureOrder(CreatureScriptableObject creature)
    {
        List<BossDataScriptableObject> bosses = GetBossesInOrder();
        BossDataScriptableObject boss = bosses.Find(b => b.mainBoss == creature)
            ?? bosses.Find(b => b.GetEncounterCreatures().Contains(creature));
        return boss != null ? boss.order : int.MaxValue;
    }
}
