/*
 * Start sets the continue button's state from whether a run save exists, focuses a button when
 * input is not the mouse, and then awaits FadeManager.FadeOut. NewGame deletes the run save before
 * loading, while ContinueGame keeps it. Both go through LoadMapScene, which raises isLoadingRun so
 * that further presses return early while the fade and scene load run. Awake copies the serialized
 * discordLink into the static DiscordLink for other code to read.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Udar.SceneManager;

// The title scene's start: loads the saves, then starts a new run or continues the saved one in the map scene
public class TitleScreen : MonoBehaviour
{
    [SerializeField] private string discordLink;
    [SerializeField] private SceneField mapScene;
    [SerializeField] private BetterButton newGameButton;
    [SerializeField] private BetterButton gameModeButton;
    [SerializeField] private ButtonAppearanceManager continueButton;

    public static string DiscordLink { get; private set; }
    public BetterButton GameModeButton => gameModeButton;
    public ButtonAppearanceManager ContinueButton => continueButton;

    /// <summary>
    /// Set once a scene load starts and never cleared in this class; it blocks double presses of
    /// either button during the fade.
    /// </summary>
    private bool isLoadingRun;

    private void Awake()
    {
        DiscordLink = discordLink;
    }

    private async void Start()
    {
        // Start is async void, so nothing awaits it; any failure in loading, button setup or the
        // fade is caught and only logged.
        try
        {
            // timeScale is global and carries across scene loads, so it is restored to normal
            // speed before anything else runs.
            Time.timeScale = 1f;
            await SaveManager.LoadFromDisk();
            bool canContinue = SaveManager.HasRunSave();
            Debug.Log(canContinue ? "Title screen: a saved run can be continued" : "Title screen: no saved run to continue");
            continueButton.SetState(canContinue ? ButtonAppearanceManager.State.Normal : ButtonAppearanceManager.State.Discarded);
            if (!InputManager.Instance.IsUsingMouse)
            {
                InputManager.SelectGameObject(canContinue ? continueButton.gameObject : newGameButton.gameObject);
            }
            await FadeManager.FadeOut(0.5f);
        }
        catch (Exception e)
        {
            Debug.LogError($"Title screen failed to start: {e}");
        }
    }

    // A new run with the game mode, difficulty and boss chosen in the menus: the saved run is dropped
    public void NewGame()
    {
        if (isLoadingRun)
        {
            return;
        }
        Debug.Log($"Starting a new run: {GameModeManager.CurrentGameMode.name}, difficulty {DifficultyConfig.currentDifficultyIndex}");
        SaveManager.DeleteRunSave();
        SoundsManager.PlaySound(SoundsManager.SoundsHolder.startNewRunButton);
        LoadMapScene();
    }

    public void ContinueGame()
    {
        if (isLoadingRun || !SaveManager.HasRunSave())
        {
            return;
        }
        Debug.Log("Continuing the saved run");
        LoadMapScene();
    }

    private async void LoadMapScene()
    {
        isLoadingRun = true;
        await FadeManager.FadeIn(0.5f);
        SceneManager.LoadScene(mapScene.BuildIndex);
    }
}
