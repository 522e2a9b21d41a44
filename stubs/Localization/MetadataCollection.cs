// Stand-in for UnityEngine.Localization.Metadata.MetadataCollection: a plain stand-in, not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine.Localization.Metadata
{
    [Serializable]
    public class MetadataCollection
    {
        [SerializeReference] private List<IMetadata> m_Items = new List<IMetadata>();

        public void AddMetadata(IMetadata md)
        {
            m_Items.Add(md);
        }

        public TObject GetMetadata<TObject>() where TObject : IMetadata
        {
            foreach (var item in m_Items)
            {
                if (item is TObject found)
                {
                    return found;
                }
            }
            return default;
        }
    }
}
