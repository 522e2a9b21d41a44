/*
 * Finds a GameRules field by name through reflection, reads it from GameModeManager.CurrentRules
 * and turns it into selector options coded as ints: 0/1 for bools, enum values, an integer range,
 * or floats in hundredths. When the player picks an option, the code is converted back to the
 * field's type and written into the current rules. isLoadingField keeps the selector's change
 * event from writing while options are being set.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

// Lets the player choose among a few values one editable rule (a GameRules field) of the current rules
[RequireComponent(typeof(SelectorAppearanceManager))]
public class GameRuleEditableFieldSelector : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI fieldNameText;
    [SerializeField] private int minIntValue = 0;
    [SerializeField] private int maxIntValue = 10;
    [SerializeField] private float floatStep = 0.25f;
    [SerializeField] private float maxFloatValue = 2f;

    private SelectorAppearanceManager selector;
    private FieldInfo displayedField;
    private bool isLoadingField;

    private void Awake()
    {
        selector = GetComponent<SelectorAppearanceManager>();
        selector.OnValueChanged += OnValueSelected;
    }

    public void DisplayEditableField(string fieldName)
    {
        // GetField(string) finds public fields only.
        displayedField = typeof(GameRules).GetField(fieldName);
        if (displayedField == null)
        {
            Debug.LogError($"GameRules has no field named {fieldName}");
            return;
        }

        // A space goes before each capital following a lowercase letter, then all is lowercased:
        // numberOfRetreatsPerTurn shows as "number of retreats per turn".
        fieldNameText.text = Regex.Replace(fieldName, "(?<=[a-z])([A-Z])", " $1").ToLowerInvariant();
        object value = displayedField.GetValue(GameModeManager.CurrentRules);
        List<(string, int)> options = new List<(string, int)>();
        int currentCode = 0;
        switch (value)
        {
            case bool boolValue:
                options.Add((ConstantsManager.BattleConfig.optionDisabledString.GetLocalizedString(), 0));
                options.Add((ConstantsManager.BattleConfig.optionEnabledString.GetLocalizedString(), 1));
                currentCode = boolValue ? 1 : 0;
                break;
            case Enum enumValue:
                foreach (object option in Enum.GetValues(displayedField.FieldType))
                {
                    options.Add((option.ToString(), Convert.ToInt32(option)));
                }
                currentCode = Convert.ToInt32(enumValue);
                break;
            case int intValue:
                // The range widens to include the current value: with bounds 0 and 10 and a value
                // of 12, options run 0 to 12.
                for (int i = Mathf.Min(minIntValue, intValue); i <= Mathf.Max(maxIntValue, intValue); i++)
                {
                    options.Add((i.ToString(), i));
                }
                currentCode = intValue;
                break;
            case float floatValue:
                // Half a step of slack lets float rounding still reach the end: step 0.25 up to 2
                // gives 0, 0.25 … 2, nine options.
                for (float f = 0f; f <= maxFloatValue + floatStep / 2f; f += floatStep)
                {
                    // Codes are hundredths, so 1.25 becomes 125.
                    options.Add((f.ToString("0.##"), Mathf.RoundToInt(f * 100)));
                }
                currentCode = Mathf.RoundToInt(floatValue * 100);
                // An off-grid value such as 1.1 (code 110) is appended as an extra option so the
                // selector can show it.
                if (!options.Exists(x => x.Item2 == currentCode))
                {
                    options.Add((floatValue.ToString("0.##"), currentCode));
                }
                break;
            default:
                Debug.LogError($"The rule {fieldName} of type {displayedField.FieldType} can't be edited");
                displayedField = null;
                return;
        }

        // SetValues and SetCurrentValue may raise OnValueChanged; the flag keeps that from writing
        // back.
        isLoadingField = true;
        selector.SetValues(options);
        selector.SetCurrentValue(currentCode);
        isLoadingField = false;
    }

    private void OnValueSelected((string text, int value) option)
    {
        if (isLoadingField || displayedField == null)
        {
            return;
        }

        Type type = displayedField.FieldType;
        // 1 means true for bools, floats divide the hundredths back, enums take the underlying
        // value, ints pass unchanged.
        object value = type == typeof(bool) ? option.value == 1
            : type == typeof(float) ? option.value / 100f
            : type.IsEnum ? Enum.ToObject(type, option.value)
            : option.value;
        // CurrentRules is shared, so every later reader sees the edit.
        displayedField.SetValue(GameModeManager.CurrentRules, value);
    }
}
