// Stand-in for UnityEngine.Localization.Settings.ILocalesProvider: a plain stand-in, not Unity's code.
using System.Collections.Generic;

namespace UnityEngine.Localization.Settings
{
    public interface ILocalesProvider
    {
        List<Locale> Locales { get; }
        Locale GetLocale(LocaleIdentifier id);
        void AddLocale(Locale locale);
    }
}
