/*
 * Turns a button into a left/right option selector. It holds a list of text and value pairs, shows
 * the current text, and while hovered steps through the list with wraparound. Each change is
 * reported through OnValueChanged.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class SelectorAppearanceManager : ButtonAppearanceManager
{
    [SerializeField] TextMeshProUGUI valueTextDisplayer;

    /// <summary>
    /// Gives empty text when the index is past the end, as with an empty list or a shorter list
    /// passed to SetValues.
    /// </summary>
    string CurrentValue => currentValueIndex < valueList.Count ? valueList[currentValueIndex].Item1 : "";
    List<(string text, int value)> valueList = new List<(string text, int value)>();
    int currentValueIndex;
    public Action<(string text, int value)> OnValueChanged;


    protected override void Start()
    {
        base.Start();
    }

    void Update()
    {
        if(isHovered)
        {
            if (InputManager.WasLeftDirectionPressedThisFrame())
            {
                SelectPreviousValue();
            }

            else if (InputManager.WasRightDirectionPressedThisFrame())
            {
                SelectNextValue();
            }
        }
    }

    /// <summary>
    /// Tells the base class this button is never pressable, so its value changes only through the
    /// direction input.
    /// </summary>
    protected override bool IsButtonPressable()
    {
        return false;
    }
    
    public override void RefreshLayout()
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
    }

    public void SetValues(List<(string, int)> values)
    {
        // Keeps the caller's list itself and the old index, and fires OnValueChanged only if that
        // index is still valid.
        valueList = values;
        RefreshValue();
    }

    public void SetCurrentValue(int value)
    {
        int valueIndex = -1;
        for (int i = 0; i < valueList.Count; i++)
        {
            if (valueList[i].Item2 == value)
            {
                valueIndex = i;
                break;
            }
        }

        // A value not found leaves -1, which SetCurrentIndex ignores, so the selection stays
        // unchanged.
        SetCurrentIndex(valueIndex);
    }

    void SetCurrentIndex(int index)
    {
        if(index >= 0 && index < valueList.Count)
        {
            currentValueIndex = index;
            RefreshValue();
        }
    }

    public void SelectNextValue()
    {
        int nextIndex = currentValueIndex + 1;
        // Example with three values: index 2 wraps to 0, and SelectPreviousValue takes 0 to 2.
        // With an empty list both indices are rejected, yet the switch sound still plays.
        if (nextIndex >= valueList.Count)
        {
            nextIndex = 0;
        }

        SetCurrentIndex(nextIndex);
        SoundsManager.PlaySound(SoundsManager.SoundsHolder.optionsHorizontalMenuSwitch);
    }

    public void SelectPreviousValue()
    {
        int previousIndex = currentValueIndex - 1;
        if (previousIndex < 0)
        {
            previousIndex = valueList.Count - 1;
        }

        SetCurrentIndex(previousIndex);
        SoundsManager.PlaySound(SoundsManager.SoundsHolder.optionsHorizontalMenuSwitch);
    }

    void RefreshValue()
    {
        valueTextDisplayer.text = CurrentValue;
        if (currentValueIndex < valueList.Count)
        {
            OnValueChanged?.Invoke(valueList[currentValueIndex]);
        }
    }
}
