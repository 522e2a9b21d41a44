/*
 * Serializable wrapper around a weighted creature table, starting empty.
 */
using System;

[Serializable]
public class CreatureTableReference
{
    public GenericTable<CreatureScriptableObject> value = new GenericTable<CreatureScriptableObject>();
}
