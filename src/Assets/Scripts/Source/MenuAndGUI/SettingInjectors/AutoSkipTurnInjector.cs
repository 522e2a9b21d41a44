/*
 * Stores the skip-turn mode as an int in PlayerPrefs and applies it by setting
 * FullscreenCreatureBarDisplayer.currentSkipTurnMode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// How the battle's move announcements and dialogue boxes go on: when the player confirms, by themselves, or quickly
public class AutoSkipTurnInjector : AbstractSelectorInjector
{
    public enum SkipTurnMode
    {
        Manual,
        Auto,
        FastAuto
    }

    private const string saveKey = "SkipTurnMode";

    // Raised with the mode that was left
    public static event Action<SkipTurnMode> OnSkipTurnModeChanged;

    protected override string SaveKey => saveKey;
    protected override int DefaultValue => (int)SkipTurnMode.Manual;

    protected override List<(string, int)> Options => new List<(string value, int)>()
    {
        (ConstantsManager.BattleConfig.optionManualSkipTurn.GetLocalizedString(), (int)SkipTurnMode.Manual),
        (ConstantsManager.BattleConfig.optionAutoSkipTurn.GetLocalizedString(), (int)SkipTurnMode.Auto),
        (ConstantsManager.BattleConfig.optionFastAutoSkipTurn.GetLocalizedString(), (int)SkipTurnMode.FastAuto)
    };

    protected override void OnValueSelected(int value)
    {
        // Nothing is saved here: the base class has already saved a selector choice, and
        // LoadPreference only reads the saved value.
        SetSkipTurnMode((SkipTurnMode)value, false);
    }

    /// <summary>
    /// Usable from other code; with savePreference it also stores the mode under the key the
    /// selector reads.
    /// </summary>
    public static void SetSkipTurnMode(SkipTurnMode mode, bool savePreference)
    {
        SkipTurnMode oldMode = FullscreenCreatureBarDisplayer.currentSkipTurnMode;
        FullscreenCreatureBarDisplayer.currentSkipTurnMode = mode;
        if (savePreference)
        {
            PlayerPrefs.SetInt(saveKey, (int)mode);
        }
        // The event fires only on a real change and carries the old mode; the new one is in
        // currentSkipTurnMode.
        if (oldMode != mode)
        {
            OnSkipTurnModeChanged?.Invoke(oldMode);
        }
    }
}
