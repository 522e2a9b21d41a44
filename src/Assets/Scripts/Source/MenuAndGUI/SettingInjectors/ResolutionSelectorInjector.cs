/*
 * Fills a selector with the screen's supported resolutions, then applies and saves the one the
 * player picks. Each option stores an index into the resolutions array. A selection reads width
 * and height back from that index, sets them with the current full-screen mode and writes them to
 * PlayerPrefs, and the static LoadPreference reapplies them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

[RequireComponent(typeof(SelectorAppearanceManager))]
public class ResolutionSelectorInjector : MonoBehaviour
{
    private SelectorAppearanceManager selectorAppearanceManager;
    private Resolution[] resolutions;
    
    public static void LoadPreference()
    {
        if (PlayerPrefs.HasKey("ResolutionWidth") && PlayerPrefs.HasKey("ResolutionHeight"))
        {
            Screen.SetResolution(PlayerPrefs.GetInt("ResolutionWidth"), PlayerPrefs.GetInt("ResolutionHeight"), Screen.fullScreenMode);
        }
    }
    
    private void Awake()
    {
        selectorAppearanceManager = GetComponent<SelectorAppearanceManager>();
        resolutions = Screen.resolutions; 
        
        List<(string, int)> options = new List<(string, int)>();
        int intValue = 0;
        foreach (var resolution in resolutions)
        {
            // A size repeated at different refresh rates is listed once, under the index of its
            // first occurrence. intValue still advances for skipped entries, so it stays a true
            // array index. For 1920x1080@60, 1920x1080@144 and 2560x1440@60, the options are
            // (1920x1080, 0) and (2560x1440, 2).
            if (!options.Exists(x => x.Item1 == string.Format("{0}x{1}", resolution.width, resolution.height)))
            {
                options.Add((string.Format("{0}x{1}", resolution.width, resolution.height), intValue));
            }
            intValue++;
        }
        selectorAppearanceManager.SetValues(options);
        selectorAppearanceManager.OnValueChanged += ResolutionSelected;
        
        // Picks the first array entry that matches the saved size, or the current screen size when
        // nothing is saved. Because it is the first occurrence, its index i equals the value
        // stored for that option.
        for (int i = 0; i < resolutions.Length; i++)
        {
            int currentWidth = PlayerPrefs.HasKey("ResolutionWidth")
                ? PlayerPrefs.GetInt("ResolutionWidth")
                : Screen.currentResolution.width;
            int currentHeight = PlayerPrefs.HasKey("ResolutionHeight")
                ? PlayerPrefs.GetInt("ResolutionHeight")
                : Screen.currentResolution.height;

            if (resolutions[i].width == currentWidth &&
                resolutions[i].height == currentHeight)
            {
                selectorAppearanceManager.SetCurrentValue(i);
                break;
            }
        }
    }

    private void ResolutionSelected((string value, int) newValue)
    {
        int width = resolutions[newValue.Item2].width;
        int height = resolutions[newValue.Item2].height;
        Screen.SetResolution(width, height, Screen.fullScreenMode);
        Debug.Log("Resolution selected: " + newValue.value);
        PlayerPrefs.SetInt("ResolutionWidth", width);
        PlayerPrefs.SetInt("ResolutionHeight", height);
    }
}
