/*
 * When its input field is selected and the player is not using the mouse, opens Steam's gamepad
 * text input, pre-filled with the field's text and limited to its character limit, then writes the
 * entered text back into the field. Submit, move and cancel actions stay disabled for the whole
 * wait. The finally block enables them again even if the Steam call throws. The wait ends on
 * Steam's dismiss event, or at once when Steam is not in Big Picture mode.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Steamworks;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TMP_InputField))]
public class VirtualKeyboardManager : MonoBehaviour
{
    private TMP_InputField inputField;
    
    void Awake()
    {
        inputField = GetComponent<TMP_InputField>();
        inputField.onSelect.AddListener(ShowVirtualKeyboard);
    }
    
    async void ShowVirtualKeyboard(string s)
    {
        if(InputManager.Instance.IsUsingMouse) return;
        
        try
        {   
            InputManager.SubmitAction.Disable();
            InputManager.MoveAction.Disable();
            InputManager.CancelAction.Disable();
            inputField.text = await GetInputFromVirtualKeyboard();
        }
        catch (System.Exception e)
        {
            Debug.LogError("Error while getting input from virtual keyboard: " + e.Message + " " + e.StackTrace);
        }
        finally
        {
            InputManager.SubmitAction.Enable();
            InputManager.MoveAction.Enable();
            InputManager.CancelAction.Enable();
        }
    }

    private async Task<string> GetInputFromVirtualKeyboard()
    {
        bool finished = false;
        var defaultText = inputField.text;
        SteamUtils.ShowGamepadTextInput(GamepadTextInputMode.Normal,
            GamepadTextInputLineMode.SingleLine,
            "",
            inputField.characterLimit, 
            defaultText);
        
        SteamUtils.OnGamepadTextInputDismissed += OnInputDismissed;

        // Outside Big Picture the dismiss event is not awaited, so the method returns whatever
        // GetEnteredGamepadText gives straight away.
        if (!SteamUtils.IsSteamInBigPictureMode)
        {
            finished = true;
        }

        await UniTask.WaitUntil(() => finished);

        SteamUtils.OnGamepadTextInputDismissed -= OnInputDismissed;
        
        return SteamUtils.GetEnteredGamepadText();

        // Local function, so the same delegate instance is both added and removed from the static
        // event.
        void OnInputDismissed(bool obj)
        {
            finished = true;
        }
    }
}
