// Stand-in for UnityEngine.Localization.Settings.LocalesProvider: a plain stand-in, not Unity's code.
using System.Collections.Generic;

namespace UnityEngine.Localization.Settings
{
    public class LocalesProvider : ILocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();

        public Locale GetLocale(LocaleIdentifier id)
        {
            return Locales.Find(locale => locale.Identifier.Code == id.Code);
        }

        public void AddLocale(Locale locale)
        {
            if (GetLocale(locale.Identifier) == null)
            {
                Locales.Add(locale);
            }
        }
    }
}
