// Stand-in for UnityEngine.Localization.Tables.TableEntryReference: a plain stand-in, not Unity's code.
using System;

namespace UnityEngine.Localization.Tables
{
    [Serializable]
    public struct TableEntryReference
    {
        [SerializeField] private long m_KeyId;
        [SerializeField] private string m_Key;

        public long KeyId => m_KeyId;
        public string Key => m_Key;

        /// <summary>
        /// Unity also converts a long key id, but this stub does not.
        /// </summary>
        public static implicit operator TableEntryReference(string key) => new TableEntryReference { m_Key = key };
    }
}
