/*
 * Lets the player pick exclusive full screen, borderless or windowed, and saves the choice under
 * "WindowMode" as its FullScreenMode number. The static LoadPreference casts the saved number back
 * and applies it. The component rebuilds its localized options on each enable and preselects the
 * saved mode, or the current mode when nothing is saved.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

[RequireComponent(typeof(SelectorAppearanceManager))]
public class WindowModeSelectorInjector : MonoBehaviour
{
    private SelectorAppearanceManager selectorAppearanceManager;
    [SerializeField] private LocalizedString windowedMode;
    [SerializeField] private LocalizedString fullscreenMode;
    [SerializeField] private LocalizedString borderlessMode;

    public static void LoadPreference()
    {
        if (PlayerPrefs.HasKey("WindowMode"))
        {
            Screen.fullScreenMode =  (FullScreenMode) PlayerPrefs.GetInt("WindowMode");
            Debug.Log(string.Format("Loaded window mode: {0}", Screen.fullScreenMode));
        }
    }
    
    private void OnEnable()
    {
        selectorAppearanceManager = GetComponent<SelectorAppearanceManager>();

        // Option values are FullScreenMode enum numbers, not list positions, so the saved int is
        // the mode itself.
        List<(string, int)> options = new List<(string, int)>
        {
            (fullscreenMode.GetLocalizedString(), (int) FullScreenMode.ExclusiveFullScreen),
            (borderlessMode.GetLocalizedString(), (int) FullScreenMode.FullScreenWindow),
            (windowedMode.GetLocalizedString(), (int) FullScreenMode.Windowed)
        };
        selectorAppearanceManager.SetValues(options);

        int currentValue = PlayerPrefs.HasKey("WindowMode") ? PlayerPrefs.GetInt("WindowMode") : (int) Screen.fullScreenMode;
        
        Debug.Log(string.Format("ENABLE Set window mode values {0}", currentValue));
        selectorAppearanceManager.OnValueChanged += WindowModeSelected;
        selectorAppearanceManager.SetCurrentValue(currentValue);
    }

    /// <summary>
    /// This is static because it touches only Screen and PlayerPrefs.
    /// </summary>
    private static void WindowModeSelected((string value, int) newValue)
    {
        FullScreenMode selected = (FullScreenMode) newValue.Item2;
        Screen.fullScreenMode = selected;
        PlayerPrefs.SetInt("WindowMode", newValue.Item2);
        Debug.Log(string.Format("Saved Window mode selected: {0}", selected));
    }
}
