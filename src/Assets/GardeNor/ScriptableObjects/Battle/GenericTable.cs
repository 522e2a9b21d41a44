using System;
using System.Collections.Generic;
using UnityEngine;

// A weighted table of things to draw, each with tags that constraints can test
[Serializable]
public class GenericTable<T>
{
    [Serializable]
    public class EncounterTableEntry
    {
        public T item;
        [SerializeField][Min(0)] private float weight = 1;
        public List<string> tags = new List<string>();

        public float Weight => weight;
    }

    public List<EncounterTableEntry> entries = new List<EncounterTableEntry>();
}
