/*
 * Maps string guids to assets of one type through a serialized list, searched linearly in both
 * directions. A null or empty guid, or a null asset, gives null silently; a key not found logs an
 * error and also gives null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class AbstractIndex<T> : ScriptableObject where T : UnityEngine.Object
{
    [Serializable]
    public class IndexEntry
    {
        public string guid;
        public T asset;
    }

    [SerializeField] private List<IndexEntry> entries = new List<IndexEntry>();

    public Dictionary<string, T> objectList
    {
        get
        {
            Dictionary<string, T> result = new Dictionary<string, T>();
            foreach (IndexEntry entry in entries)
            {
                // A duplicate guid keeps the last entry's asset; the dictionary is rebuilt on
                // every read.
                result[entry.guid] = entry.asset;
            }
            return result;
        }
    }

    public T GetObject(string guid)
    {
        if (string.IsNullOrEmpty(guid))
        {
            return null;
        }

        IndexEntry entry = entries.Find(e => e.guid == guid);
        if (entry == null)
        {
            Debug.LogError($"{name}: no asset with guid {guid}");
        }
        return entry?.asset;
    }

    public string GetGuid(T asset)
    {
        if (asset == null)
        {
            return null;
        }

        IndexEntry entry = entries.Find(e => e.asset == asset);
        if (entry == null)
        {
            Debug.LogError($"{name}: {asset.name} is not indexed");
        }
        return entry?.guid;
    }
}
