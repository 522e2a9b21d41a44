// Stand-in for UnityEngine.Localization.Tables.StringTable: a plain stand-in, not Unity's code.
// Entries are held by key id; the key names live in the collection's SharedTableData.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Localization.Tables
{
    public class StringTable : LocalizationTable, IEnumerable<KeyValuePair<long, StringTableEntry>>
    {
        private readonly Dictionary<long, StringTableEntry> entries = new Dictionary<long, StringTableEntry>();

        public StringTableEntry AddEntry(string key, string localized)
        {
            // Ids here are key positions plus one (the first key gets 1), not ids made by Unity's
            // key generator.
            var id = SharedData.GetOrAddId(key);
            if (entries.TryGetValue(id, out var entry))
            {
                entry.Value = localized;
                return entry;
            }
            return entries[id] = new StringTableEntry(this, id, localized);
        }

        public StringTableEntry GetEntry(string key)
        {
            return GetEntry(SharedData?.GetId(key) ?? 0);
        }

        public StringTableEntry GetEntry(long keyId)
        {
            return entries.TryGetValue(keyId, out var entry) ? entry : null;
        }

        public IEnumerator<KeyValuePair<long, StringTableEntry>> GetEnumerator() => entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
