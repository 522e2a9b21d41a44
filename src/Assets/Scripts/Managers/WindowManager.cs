/*
 * Spawns the modal window prefab from the battle config, awaits the player's choice and counts the
 * windows open meanwhile, so IsWindowOpen tells other code one is showing. The ok and yes/no
 * helpers fill in default titles and button labels.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

// Opens the modal windows the game awaits: an ok window, a yes/no window or a choice among options
public static class WindowManager
{
    private static int openWindows;

    public static bool IsWindowOpen => openWindows > 0;

    public static Task DisplayOkInformation(LocalizedString content, LocalizedString title = null)
    {
        return DisplayWindowSelection(OrDefault(title, Config.informationTitle), content, ModalWindowBehaviour.StampType.Information, Config.okButton);
    }

    public static Task DisplayOkWarning(LocalizedString content, LocalizedString title = null)
    {
        return DisplayWindowSelection(OrDefault(title, Config.warningTitle), content, ModalWindowBehaviour.StampType.Warning, Config.okButton);
    }

    // True when the player answers yes
    public static async Task<bool> DisplayYesNoWarning(LocalizedString content, LocalizedString title = null)
    {
        LocalizedString yes = Config.yesButton;
        // No is passed first so cancelling answers no; the result is compared with the same yes
        // object that was passed.
        return await DisplayWindowSelection(OrDefault(title, Config.warningTitle), content, ModalWindowBehaviour.StampType.Warning, Config.noButton, yes) == yes;
    }

    // The option the player chose; the first option is the one cancelling chooses
    public static async Task<LocalizedString> DisplayWindowSelection(LocalizedString title, LocalizedString content, ModalWindowBehaviour.StampType stampType, params LocalizedString[] options)
    {
        // Passing true to GetComponentInChildren also finds the behaviour on an inactive child.
        ModalWindowBehaviour window = Object.Instantiate(Config.modalWindowPrefab).GetComponentInChildren<ModalWindowBehaviour>(true);
        openWindows++;
        try
        {
            return await window.Show(title, content, stampType, options);
        }
        finally
        {
            // finally keeps the count right even when Show throws or its task faults.
            openWindows--;
        }
    }

    private static BattleConfigScriptableObject Config => ConstantsManager.BattleConfig;

    /// <summary>
    /// A null or empty title falls back to the default.
    /// </summary>
    private static LocalizedString OrDefault(LocalizedString title, LocalizedString defaultTitle) => title == null || title.IsEmpty ? defaultTitle : title;
}
