// Stand-in for UnityEngine.Localization.Tables.SharedTableData: a plain stand-in, not Unity's code.
// The keys of a table collection, shared by its tables of every locale: each key has an id.
using System.Collections.Generic;

namespace UnityEngine.Localization.Tables
{
    public class SharedTableData : ScriptableObject
    {
        [SerializeField] private string m_TableCollectionName;
        [SerializeField] private List<string> m_Keys = new List<string>();

        public string TableCollectionName
        {
            get => m_TableCollectionName;
            set => m_TableCollectionName = value;
        }

        public long GetId(string key)
        {
            return m_Keys.IndexOf(key) + 1;
        }

        public string GetKey(long id)
        {
            return id > 0 && id <= m_Keys.Count ? m_Keys[(int)id - 1] : null;
        }

        internal long GetOrAddId(string key)
        {
            var id = GetId(key);
            if (id == 0)
            {
                m_Keys.Add(key);
                id = m_Keys.Count;
            }
            return id;
        }
    }
}
