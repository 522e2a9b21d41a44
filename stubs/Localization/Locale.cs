// Stand-in for UnityEngine.Localization.Locale: a plain stand-in, not Unity's code.
using UnityEngine.Localization.Metadata;

namespace UnityEngine.Localization
{
    public class Locale : ScriptableObject
    {
        [SerializeField] private LocaleIdentifier m_Identifier;
        [SerializeField] private MetadataCollection m_Metadata = new MetadataCollection();

        public LocaleIdentifier Identifier => m_Identifier;

        public MetadataCollection Metadata => m_Metadata;

        public string LocaleName => name;

        public static Locale CreateLocale(string code)
        {
            var locale = CreateInstance<Locale>();
            locale.m_Identifier = new LocaleIdentifier(code);
            locale.name = locale.m_Identifier.ToString();
            return locale;
        }

        public override string ToString() => LocaleName;
    }
}
