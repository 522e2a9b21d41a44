/*
 * Runs the defeat screen. ShowDefeatPanel opens the main panel, stops the music, drops any held
 * card, moves the undo button onto the panel and fades the panel in. The panel then closes one of
 * two ways. CancelMenuShow puts the battle back to waiting for players. AcceptDefeat shows the
 * final panel, ends the run's save and timer, grants XP outside the demo and saves global data.
 * Both exits give the undo button back to the parent recorded in ShowDefeatPanel, and both do
 * nothing once the final panel is up.
 */
using System;
using DG.DeAudio;
using DG.Tweening;
using UnityEngine;

// Shown when a battle is lost: the turn can still be undone until the player accepts the defeat, which ends the run
public class DefeatPanelDisplay : MonoBehaviour
{
    [SerializeField] private GameObject mainPanel;
    [SerializeField] private GameObject realDeathPanel;
    [SerializeField] private RectTransform undoButton;
    [SerializeField] private BattleManager battleManager;
    [SerializeField] private DeAudioClipData defeatJingle;

    /// <summary>
    /// Set in Awake with no check, so the last instance to awaken is the one other code reaches.
    /// </summary>
    public static DefeatPanelDisplay Instance { get; private set; }

    public bool IsMenuOpen => mainPanel.activeSelf;
    public bool IsShowingRealDeathMenu { get; private set; }

    private Transform originalUndoParent;

    private void Awake()
    {
        Instance = this;
    }

    public async void ShowDefeatPanel()
    {
        Debug.Log("Showing defeat panel");
        IsShowingRealDeathMenu = false;
        mainPanel.SetActive(true);
        realDeathPanel.SetActive(false);
        BoardAppearanceManager.Instance.StopMusic();
        DragDropManager.Instance.CancelHold();
        // Recorded before the move below; both exits use it to put the button back.
        originalUndoParent = undoButton.parent;
        // Passing true keeps the button at the same place on screen while it changes parent.
        undoButton.SetParent(mainPanel.transform, true);
        // A failing jingle is only logged, so the panel still fades in.
        try
        {
            DeAudioManager.Play(defeatJingle);
        }
        catch (Exception e)
        {
            Debug.LogError($"Failed to play the defeat jingle: {e.Message}");
        }
        // Fades from 0 to 1 over 0.25 s; the method is async void, so callers cannot wait for the
        // fade.
        await mainPanel.GetComponent<CanvasGroup>().DOFade(1, 0.25f).From(0).SetEase(Ease.InOutSine).AsyncWaitForCompletion();
    }

    // The last turn was undone or redone: the battle goes on
    public void CancelMenuShow()
    {
        if (!IsMenuOpen || IsShowingRealDeathMenu)
        {
            return;
        }
        battleManager.Progress = BattleManager.BattleProgress.WaitingForPlayers;
        mainPanel.SetActive(false);
        undoButton.SetParent(originalUndoParent);
        // Clearing these undone snapshots when the battle resumes means they can no longer be
        // brought back.
        battleManager.UndidBattleStateSnapshots.Clear();
        BoardAppearanceManager.Instance.LoadCurrentBiomeMusic();
    }

    public async void AcceptDefeat()
    {
        if (!IsMenuOpen || IsShowingRealDeathMenu)
        {
            return;
        }
        // Set before any await so that a repeated call, or a CancelMenuShow, made during the
        // awaits below returns at the guard.
        IsShowingRealDeathMenu = true;
        undoButton.SetParent(originalUndoParent);
        realDeathPanel.SetActive(true);
        RunDurationManager.StopRunDuration();
        if (!Application.isEditor)
        {
            RunTelemetry.SaveRunData(false);
        }
        SaveManager.DeleteRunSave();
        // As at the end of a won run, the demo gives no XP
        if (!ConstantsManager.DemoConfig.IsDemoVersion)
        {
            int xpToEarn = XpManager.GetXpToEarn(false);
            // The XP panel must be shown before the gain is applied to its bar.
            await ExperiencePanel.Instance.ShowPanel(xpToEarn);
            await XpManager.GainXp(xpToEarn, ExperiencePanel.Instance.XpBar);
        }
        // Runs last, after the XP gain has been awaited.
        await SaveManager.SaveGlobalDataToDisk();
    }
}
