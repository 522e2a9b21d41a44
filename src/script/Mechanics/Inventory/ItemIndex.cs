/*
 * Index of item assets, adding nothing to its base class.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ItemIndex", menuName = "ScriptableObjects/Indexes/Item Index")]
public class ItemIndex : AbstractIndex<ItemScriptableObject>
{
}
