// Stand-in for UnityEngine.Localization.Settings.LocalizationSettings: a plain stand-in, not Unity's code.
// Available locales start with "en" alone (the baked-in locale assets are not in this project); it is the one selected first.
using System;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization.Settings
{
    public class LocalizationSettings
    {
        private static readonly LocalizationSettings instance = new LocalizationSettings();
        private static ILocalesProvider availableLocales;
        private static Locale selectedLocale;

        public static event Action<Locale> SelectedLocaleChanged;

        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation => new AsyncOperationHandle<LocalizationSettings>(instance);

        public static ResourceManager ResourceManager { get; } = new ResourceManager();

        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();

        public static ILocalesProvider AvailableLocales
        {
            get
            {
                if (availableLocales == null)
                {
                    availableLocales = new LocalesProvider();
                    availableLocales.AddLocale(Locale.CreateLocale("en"));
                }
                return availableLocales;
            }
        }

        public static Locale SelectedLocale
        {
            // Unlike Unity, which asks its startup locale selectors for the first locale, this
            // stub selects the first available locale when none has been set.
            get => selectedLocale ??= AvailableLocales.Locales[0];
            set
            {
                if (value == selectedLocale)
                {
                    return;
                }
                selectedLocale = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }
    }
}
