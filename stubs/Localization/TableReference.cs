// Stand-in for UnityEngine.Localization.Tables.TableReference: a plain stand-in, not Unity's code.
using System;

namespace UnityEngine.Localization.Tables
{
    [Serializable]
    public struct TableReference
    {
        [SerializeField] private string m_TableCollectionName;

        public string TableCollectionName => m_TableCollectionName;

        /// <summary>
        /// Unity also converts a table Guid, but this stub does not.
        /// </summary>
        public static implicit operator TableReference(string tableCollectionName) => new TableReference { m_TableCollectionName = tableCollectionName };
    }
}
