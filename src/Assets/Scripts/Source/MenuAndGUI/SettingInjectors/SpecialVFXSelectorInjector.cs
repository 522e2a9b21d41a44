/*
 * Offers a localized off/on choice for special battle visual effects, on by default. The stored
 * value is inverted when applied: 0 sets disableVisualEffects and 1 clears it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

public class SpecialVFXSelectorInjector : AbstractSelectorInjector
{
    protected override string SaveKey => "SpecialVisualEffectsSetting";
    protected override int DefaultValue => 1;
    
    protected override List<(string, int)> Options => new List<(string value, int)>()
    {
        (ConstantsManager.BattleConfig.optionDisabledString.GetLocalizedString(), 0),
        (ConstantsManager.BattleConfig.optionEnabledString.GetLocalizedString(), 1)
    };
    
    protected override void OnValueSelected(int value)
    {
        SpecialBattleGraphicalEffectsManager.disableVisualEffects = value == 0;
    }
}
