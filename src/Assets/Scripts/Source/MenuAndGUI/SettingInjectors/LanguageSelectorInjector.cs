/*
 * Builds one selector option per available locale, labelled with its native name or code, with its
 * index in the locale list as the value. A choice sets LocalizationSettings.SelectedLocale and
 * saves that index to PlayerPrefs; LoadPreference reapplies a saved index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

// The language setting: one option per available locale, kept in PlayerPrefs, applied to the selected locale
[RequireComponent(typeof(SelectorAppearanceManager))]
public class LanguageSelectorInjector : MonoBehaviour
{
    private const string saveKey = "Language";

    private SelectorAppearanceManager selectorAppearanceManager;

    // Also called once the custom locales are added, so a saved custom language can be applied
    public static void LoadPreference()
    {
        List<Locale> locales = LocalizationSettings.AvailableLocales.Locales;
        // -1 means no saved language; an index outside the current list leaves the locale
        // unchanged.
        int index = PlayerPrefs.GetInt(saveKey, -1);
        if (index >= 0 && index < locales.Count)
        {
            LocalizationSettings.SelectedLocale = locales[index];
            Debug.Log($"Loaded language: {locales[index].Identifier.Code}");
        }
    }

    private void OnEnable()
    {
        selectorAppearanceManager = GetComponent<SelectorAppearanceManager>();
        List<Locale> locales = LocalizationSettings.AvailableLocales.Locales;
        List<(string, int)> options = new List<(string, int)>();
        for (int i = 0; i < locales.Count; i++)
        {
            // A locale whose CultureInfo is null shows its code instead.
            options.Add((locales[i].Identifier.CultureInfo?.NativeName ?? locales[i].Identifier.Code, i));
        }
        selectorAppearanceManager.OnValueChanged -= LanguageSelected;
        selectorAppearanceManager.SetValues(options);
        // IndexOf gives -1 when the selected locale is not in the list.
        selectorAppearanceManager.SetCurrentValue(locales.IndexOf(LocalizationSettings.SelectedLocale));
        selectorAppearanceManager.OnValueChanged += LanguageSelected;
    }

    private void OnDisable()
    {
        selectorAppearanceManager.OnValueChanged -= LanguageSelected;
    }

    private static void LanguageSelected((string text, int value) option)
    {
        // The option value is a list index, so it only means the same locale while the list keeps
        // the order it had when OnEnable built the options.
        LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[option.value];
        PlayerPrefs.SetInt(saveKey, option.value);
        Debug.Log($"Saved language: {LocalizationSettings.SelectedLocale.Identifier.Code}");
    }
}
