/*
 * Reduces an item instance to its data asset's name for telemetry.
 */
using System;
using UnityEngine;

[Serializable]
public class SimplifiedItem
{
    public string itemName;

    public SimplifiedItem(ItemInstance item)
    {
        itemName = item.ItemData.name;
    }
}
