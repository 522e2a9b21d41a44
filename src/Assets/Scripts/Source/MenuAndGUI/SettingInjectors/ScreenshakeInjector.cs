/*
 * Offers a localized off/on choice saved under "ScreenShake" and on by default. A stored 1 enables
 * camera shake, and 0 turns it off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

public class ScreenshakeInjector : AbstractSelectorInjector
{
    protected override string SaveKey => "ScreenShake";
    protected override List<(string, int)> Options => new List<(string value, int)>()
    {
        (ConstantsManager.BattleConfig.optionDisabledString.GetLocalizedString(), 0),
        (ConstantsManager.BattleConfig.optionEnabledString.GetLocalizedString(), 1)
    };
    protected override int DefaultValue => 1;

    protected override void OnValueSelected(int value)
    {
        CameraShaker.enableScreenShake = value == 1;
    }
}
