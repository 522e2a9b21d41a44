using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static AutoSkipTurnInjector.SkipTurnMode;

public class SettingsTests : GameTest
{
    [Fact]
    public void AChosenSettingIsKeptAndAppliedAtTheNextStart()
    {
        Constants();
        AutoSkipTurnInjector.SetSkipTurnMode(Manual, false);
        var left = new List<AutoSkipTurnInjector.SkipTurnMode>();
        AutoSkipTurnInjector.OnSkipTurnModeChanged += left.Add;
        try
        {
            Selector<AutoSkipTurnInjector>().SelectNextValue();
        }
        finally
        {
            AutoSkipTurnInjector.OnSkipTurnModeChanged -= left.Add;
        }
        Assert.Equal((Auto, Manual), (FullscreenCreatureBarDisplayer.currentSkipTurnMode, Assert.Single(left)));

        FullscreenCreatureBarDisplayer.currentSkipTurnMode = Manual;
        SceneManager.LoadScene(0);
        RunFrames(1);
        var selector = Selector<AutoSkipTurnInjector>();
        Spawn<SaveManager>();
        RunFrames(1);
        Assert.Equal(Auto, FullscreenCreatureBarDisplayer.currentSkipTurnMode);
        Assert.Equal(1, Get<int>(selector, "currentValueIndex"));
    }

    [Fact]
    public void TheSkipModeIsKeptWhenAskedAndAnnouncedOnlyWhenItChanges()
    {
        AutoSkipTurnInjector.SetSkipTurnMode(FastAuto, true);
        var left = new List<AutoSkipTurnInjector.SkipTurnMode>();
        AutoSkipTurnInjector.OnSkipTurnModeChanged += left.Add;
        try
        {
            AutoSkipTurnInjector.SetSkipTurnMode(FastAuto, true);
            AutoSkipTurnInjector.SetSkipTurnMode(Manual, false);
        }
        finally
        {
            AutoSkipTurnInjector.OnSkipTurnModeChanged -= left.Add;
        }
        Assert.Equal(FastAuto, Assert.Single(left));
        Assert.Equal((int)FastAuto, PlayerPrefs.GetInt("SkipTurnMode", -1));
    }

    [Fact]
    public void TheChosenLanguageIsAppliedOnceItsLocaleIsAvailable()
    {
        List<Locale> locales = LocalizationSettings.AvailableLocales.Locales;
        Locale before = LocalizationSettings.SelectedLocale;
        Locale custom = Locale.CreateLocale("x-test");
        try
        {
            PlayerPrefs.SetInt("Language", locales.Count);
            LanguageSelectorInjector.LoadPreference();
            Assert.Same(before, LocalizationSettings.SelectedLocale);

            LocalizationSettings.AvailableLocales.AddLocale(custom);
            LanguageSelectorInjector.LoadPreference();
            Assert.Same(custom, LocalizationSettings.SelectedLocale);

            Constants();
            Selector<LanguageSelectorInjector>().SelectPreviousValue();
            Assert.Equal(locales.Count - 2, PlayerPrefs.GetInt("Language", -1));
            Assert.Same(locales[^2], LocalizationSettings.SelectedLocale);
        }
        finally
        {
            locales.Remove(custom);
            LocalizationSettings.SelectedLocale = before;
        }
    }

    // A selector of the settings page with its injector, as in the pause menu
    private static SelectorAppearanceManager Selector<T>() where T : MonoBehaviour
    {
        var gameObject = new GameObject(typeof(T).Name);
        gameObject.SetActive(false);
        gameObject.AddComponent<Image>();
        var text = new GameObject("Value").AddComponent<TextMeshProUGUI>();
        text.transform.SetParent(gameObject.transform);
        var selector = Set(gameObject.AddComponent<SelectorAppearanceManager>(), ("valueTextDisplayer", text));
        gameObject.AddComponent<T>();
        gameObject.SetActive(true);
        return selector;
    }
}
