/*
 * Snapshot of one offered encounter option. Each enemy becomes a SimplifiedCreature and each item
 * a SimplifiedItem, in order, and the diary event is reduced through SimplifiedEvent. A null
 * diaryEvent throws there.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SimplifiedEncounterChoice
{
    public List<SimplifiedCreature> enemies;
    public List<SimplifiedItem> items;
    public SimplifiedEvent diaryEvent;
    public SimplifiedEncounterChoice(EncounterChoice choice)
    {
        enemies = new();
        items = new();

        //get all enemy creatures
        foreach (CreatureInstance enemy in choice.enemies)
        {
            enemies.Add(new SimplifiedCreature(enemy));
        }

        //get all encounter items
        foreach (ItemInstance item in choice.items)
        {
            items.Add(new SimplifiedItem(item));
        }

        //get the diary event
        diaryEvent = new SimplifiedEvent(choice.diaryEvent);
    }
}
