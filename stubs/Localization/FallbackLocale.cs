// Stand-in for UnityEngine.Localization.Metadata.FallbackLocale: a plain stand-in, not Unity's code.
using System;

namespace UnityEngine.Localization.Metadata
{
    [Serializable]
    public class FallbackLocale : IMetadata
    {
        [SerializeField] private Locale m_Locale;

        public FallbackLocale(Locale fallback)
        {
            m_Locale = fallback;
        }

        public Locale Locale => m_Locale;
    }
}
