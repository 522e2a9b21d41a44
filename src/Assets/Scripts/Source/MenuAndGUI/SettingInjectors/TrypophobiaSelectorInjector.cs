/*
 * Offers a localized off/on choice for trypophobia censorship, off by default. Selecting 1 sets
 * the static flag on CreatureScriptableObject, and 0 clears it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

public class TrypophobiaSelectorInjector : AbstractSelectorInjector
{
    protected override string SaveKey => "TrypophobiaCensorship";
    protected override int DefaultValue => 0;

    protected override List<(string, int)> Options => new List<(string value, int)>()
    {
        (ConstantsManager.BattleConfig.optionDisabledString.GetLocalizedString(), 0),
        (ConstantsManager.BattleConfig.optionEnabledString.GetLocalizedString(), 1)
    };

    protected override void OnValueSelected(int value)
    {
        CreatureScriptableObject.IsTrypophobiaCensored = value == 1;
    }
}
