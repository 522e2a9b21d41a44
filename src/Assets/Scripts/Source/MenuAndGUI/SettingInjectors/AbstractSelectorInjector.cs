/*
 * Subclasses supply the save key, default, options and how to apply a value; on enable the
 * selector is filled and set to the stored value, and each choice is saved to PlayerPrefs before
 * being applied.
 */
using System.Collections.Generic;
using UnityEngine;

// A setting chosen with a selector, kept in PlayerPrefs, applied when chosen and at start (LoadPreference)
[RequireComponent(typeof(SelectorAppearanceManager))]
public abstract class AbstractSelectorInjector : MonoBehaviour
{
    private SelectorAppearanceManager selectorAppearanceManager;

    protected abstract string SaveKey { get; }
    protected abstract int DefaultValue { get; }
    protected abstract List<(string, int)> Options { get; }

    protected abstract void OnValueSelected(int value);

    public void LoadPreference()
    {
        // Applies the saved value, or DefaultValue when none exists, without touching the
        // selector.
        OnValueSelected(PlayerPrefs.GetInt(SaveKey, DefaultValue));
    }

    private void OnEnable()
    {
        selectorAppearanceManager = GetComponent<SelectorAppearanceManager>();
        // Unsubscribed while options and the stored value are set, so any change event they raise
        // isn't saved again; it also keeps re-enabling from doubling the handler.
        selectorAppearanceManager.OnValueChanged -= ValueSelected;
        selectorAppearanceManager.SetValues(Options);
        selectorAppearanceManager.SetCurrentValue(PlayerPrefs.GetInt(SaveKey, DefaultValue));
        selectorAppearanceManager.OnValueChanged += ValueSelected;
    }

    private void OnDisable()
    {
        selectorAppearanceManager.OnValueChanged -= ValueSelected;
    }

    private void ValueSelected((string text, int value) option)
    {
        PlayerPrefs.SetInt(SaveKey, option.value);
        OnValueSelected(option.value);
    }
}
