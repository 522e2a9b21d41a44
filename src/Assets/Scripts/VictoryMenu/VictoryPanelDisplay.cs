/*
 * Shows the end-of-battle panel through a scene-wide singleton. Opening it stops the board music,
 * cancels any held drag and spawns non-draggable cards for the tamed creatures. It also plays a
 * jingle that crossfades into looping victory music and fades in the localized titles. Unless undo
 * is prevented, the undo button is moved into the panel. CancelMenuShow puts the button back,
 * returns the battle to waiting for players, clears the undone snapshots and restores biome music.
 * CloseMenuButton may first show a tutorial warning and then reports the win to RunManager. Both
 * rely on the battleState stored by ShowVictoryPanel.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DisplayScripts;
using DG.DeAudio;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class VictoryPanelDisplay : MonoBehaviour, ICardHolder
{
    [SerializeField] private TextMeshProUGUI mainTitle;
    [SerializeField] private TextMeshProUGUI noTamesTitle;
    [SerializeField] private LocalizedString mainTitleString;
    [SerializeField] private LocalizedString noTamesTitleString;
    [SerializeField] private GameObject mainPanel;
    [SerializeField] private GameObject tamingResultPanel;
    [SerializeField] private TextMeshProUGUI tamingResultTitle;
    [SerializeField] private LocalizedString tamingResultTitleString;
    [SerializeField] private Transform tamingResultCardParent;
    [SerializeField] private RectTransform undoButton;
    [SerializeField] private DeAudioClipData victoryJingle;
    [SerializeField] private DeAudioClipData victoryMusic;
    
    public static VictoryPanelDisplay Instance { get; private set; }

    /// <summary>
    /// Open state is read only from mainPanel's active flag; CancelMenuShow uses it to ignore calls
    /// while the panel is hidden.
    /// </summary>
    public bool IsMenuOpen => mainPanel.activeSelf;

    private RectTransform originalUndoParent;
    private BattleState battleState;

    private List<GameObject> spawnedCards = new();

    private DeAudioSource jinglePlayer;
    private Tween startVictoryMusicLoopTween;

    void Awake()
    {
        Instance = this;
    }

    public async void ShowVictoryPanel(List<CreatureInstance> tamedCreatures, BattleState battleState, bool preventUndo = false)
    {
        Debug.Log($"Showing victory panel, preventUndo: {preventUndo}");
        
        mainPanel.SetActive(true);

        mainTitle.transform.localScale = Vector3.zero;

        BoardAppearanceManager.Instance.StopMusic();

        DragDropManager.Instance.CancelHold();

        // The parent is recorded even when preventUndo leaves the button in place, so
        // CancelMenuShow then just re-applies the same parent.
        originalUndoParent = undoButton.parent as RectTransform;
        if (!preventUndo)
        {
            undoButton.SetParent(mainPanel.transform, true);
        }

        // Cards from an earlier showing are destroyed first, so calling this twice does not stack
        // cards.
        DestroyAllSpawnedCards();
        SpawnCreaturesDisplay(tamedCreatures);

        PlaySound();

        mainTitle.text = mainTitleString.GetLocalizedString();
        noTamesTitle.text = noTamesTitleString.GetLocalizedString();
        tamingResultTitle.text = tamingResultTitleString.GetLocalizedString();

        mainTitle.transform.DOScale(1, 0.5f).From(0).SetEase(Ease.OutBack);

        // With no tamed creatures, the result panel is hidden and the no-tames title is shown
        // instead.
        if (tamedCreatures.Count > 0)
        {
            tamingResultPanel.SetActive(true);

            tamingResultPanel.GetComponentInChildren<CanvasGroup>().DOFade(1, 0.5f).From(0).SetEase(Ease.InOutSine);

            noTamesTitle.gameObject.SetActive(false);
        }
        else
        {
            tamingResultPanel.SetActive(false);
            noTamesTitle.gameObject.SetActive(true);
        }

        this.battleState = battleState;

        await mainPanel.GetComponent<CanvasGroup>().DOFade(1, 0.25f).From(0).SetEase(Ease.InOutSine).AsyncWaitForCompletion();
    }

    public void CancelMenuShow()
    {
        if (!IsMenuOpen)
        {
            return;
        }

        // The battle goes back to WaitingForPlayers before the panel hides. The list of undone
        // snapshots is emptied afterwards.
        battleState.BattleManager.Progress = BattleManager.BattleProgress.WaitingForPlayers;

        mainPanel.SetActive(false);
        // This SetParent overload keeps world position, like the call that moved the button into
        // the panel.
        undoButton.SetParent(originalUndoParent);

        battleState.BattleManager.UndidBattleStateSnapshots.Clear();

        DestroyAllSpawnedCards();
        StopVictoryMusic();
        BoardAppearanceManager.Instance.LoadCurrentBiomeMusic();
    }

    public void StopVictoryMusic()
    {
        if (jinglePlayer != null)
        {
            jinglePlayer.FadeOut(1.5f);
        }
        // The ?. skips the fade when GetAudioSource returns null for the loop clip.
        victoryMusic.GetAudioSource()?.FadeOut(1.5f);
    }

    public async void CloseMenuButton()
    {
        try
        {
            // The advice is shown only when a tutorial exists and reports it is due. Once it is
            // dismissed, part 2 is flagged.
            if (GenericTutorial.Instance != null && GenericTutorial.Instance.ShouldShowTamingAdvicePart1())
            {
                await WindowManager.DisplayOkWarning(GenericTutorial.Instance.TamingAdvicePart1, GenericTutorial.Instance.TamingAdviceTitle);
                GenericTutorial.shouldShowTameAdvicePart2 = true;
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Error showing taming advice 1: {e} {e.StackTrace}");
        }

        // Reached even if the warning fails, because that exception is logged and swallowed. The
        // ?. skips reporting when no RunManager exists.
        RunManager.Instance?.OnWonBattle(battleState);
    }

    private void DestroyAllSpawnedCards()
    {
        spawnedCards.ForEach(card =>
        {
            Destroy(card);
        });
        spawnedCards.Clear();
    }

    private void PlaySound()
    {
        // Any exception from audio setup is discarded, so the panel still opens without sound.
        try
        {
            jinglePlayer = DeAudioManager.Play(victoryJingle);
            jinglePlayer.FadeIn(5);

            // The loop crossfade is scheduled half a second before the jingle ends; for example, a
            // 4 s jingle triggers it at 3.5 s.
            startVictoryMusicLoopTween = DOVirtual.DelayedCall(jinglePlayer.duration - 0.5f, () =>
            {
                if(jinglePlayer.isFadingOut || !jinglePlayer.isPlaying) return; // Stop the victory music if the jingle has ended prematurely
                DeAudioManager.Crossfade(victoryMusic);
            });
        }
        catch (System.Exception e) 
        {
        }
    }

    /// <summary>
    /// async void, so ShowVictoryPanel carries on without waiting for the sorting fix-up a frame
    /// later.
    /// </summary>
    async void SpawnCreaturesDisplay(List<CreatureInstance> tamedCreatures)
    {
        // Read before the wait, so every card gets the layer of the canvas holding the main panel.
        var mainPanelSortingLayer = mainPanel.GetComponentInParent<Canvas>().sortingLayerID;

        foreach (var creature in tamedCreatures)
        {
            var card = CardFactory.Instance.InstantiateCreatureCard(creature, tamingResultCardParent, this);
            spawnedCards.Add(card.Item1);
            card.Item2.CardDragger.allowDrag = false;
        }

        // To wait for the card grid to be created, how stupid it is that we need the extra delayframe for its deserialization
        await UniTask.DelayFrame(1, PlayerLoopTiming.Update);

        foreach (var card in spawnedCards)
        {
            // Each card needs its own Canvas; overriding sorting moves it onto the panel's layer
            // instead of the one it inherits.
            var canvas = card.GetComponent<Canvas>();
            canvas.overrideSorting = true;
            canvas.sortingLayerID = mainPanelSortingLayer;
        }
    }

    void OnDestroy()
    {
        // Kills the pending loop-start call so it does not run against the jingle player after
        // this object is gone.
        startVictoryMusicLoopTween?.Kill();
    }
}
