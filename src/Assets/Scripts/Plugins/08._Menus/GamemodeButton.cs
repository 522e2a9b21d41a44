/*
 * Draws one mode entry in the picker: its name, or, when the player's level is below the mode's
 * unlock level, a lock icon and the required level. A click forwards the mode to
 * GameModeSelectionMenu.SelectGameMode, and each frame the background alpha eases toward a
 * highlight value while this entry matches GameModeManager.CurrentGameMode.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class GamemodeButton : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI gameModeTitleText;
    [SerializeField] private Button button;
    [SerializeField] private Image lockedIcon;
    [SerializeField] private LocalizedString lockedLevelText;
    [SerializeField] private ButtonGrower buttonGrower;
    [SerializeField] private SelectionOutlineEnabler selectionOutlineEnabler;
    [SerializeField] private Image difficultyStar;

    public Button Button => button;
    
    /// <summary>
    /// Replaced in Awake by the image's own alpha, which becomes the unselected alpha.
    /// </summary>
    private float initialAlpha = 0.7f;
    private GameModeScriptableObject displayedGameMode;
    private GameModeSelectionMenu gamemodeSelectionMenu;
    private Color cachedButtonColor;
    private Vector4 defaultMargin;
    
    private const float colorLerpSpeed = 20;
    private const float selectedAlpha = 0.95f;
    
    private void Awake()
    {
        // Cached before DisplayGamemode changes margin or color, so each display starts from the
        // prefab values.
        defaultMargin = gameModeTitleText.margin;
        initialAlpha = button.image.color.a;
        cachedButtonColor = button.image.color;
    }
    
    private void Update()
    {
        // Stays idle until DisplayGamemode has supplied the menu.
        if (gamemodeSelectionMenu != null)
        {
            GetButtonColor(out var color);
            // Moves a deltaTime times 20 fraction of the gap each frame; at 60 fps that is about a
            // third of the remaining difference per frame.
            button.image.color = Color.Lerp(button.image.color, color, Time.deltaTime * colorLerpSpeed);
        }
    }

    public void DisplayGamemode(GameModeScriptableObject gameMode, GameModeSelectionMenu gamemodeSelectionMenu)
    {
        displayedGameMode = gameMode;
        bool gameModeIsUnlocked = IsGameModeUnlocked();
        if (gameModeIsUnlocked)
        {
            gameModeTitleText.margin = defaultMargin;
        }
        else
        {
            EffectsAPI.SetLocalizedStringVariable(lockedLevelText, "level", displayedGameMode.levelUnlock.ToString());
            // The extra 50 of left margin leaves room for the lock icon beside the level text.
            gameModeTitleText.margin = defaultMargin + new Vector4(50, 0,0,0);
        }
        gameModeTitleText.text = gameModeIsUnlocked ? gameMode.gameModeName.GetLocalizedString() : " " + lockedLevelText.GetLocalizedString();
        this.gamemodeSelectionMenu = gamemodeSelectionMenu;
        lockedIcon.gameObject.SetActive(!gameModeIsUnlocked);
        button.onClick.AddListener(() =>
        {
            gamemodeSelectionMenu.SelectGameMode(displayedGameMode);
        });
        button.image.color = GetButtonColor();
        RefreshDifficultyStar();
    }

    private void RefreshDifficultyStar()
    {
        int difficultyLvl = UnlockablesManager.GetGameModeVictoryHighestDifficultyLevel(displayedGameMode);
        // A negative level hides the star; zero or more picks that difficulty's victory star
        // sprite.
        difficultyStar.gameObject.SetActive(difficultyLvl >= 0);
        if (difficultyLvl >= 0)
        {
            difficultyStar.sprite = DifficultyConfig.GetDifficulty(difficultyLvl).victoryStar;
        }
    }

    private bool IsGameModeUnlocked()
    {
        return XpManager.CurrentLevel >= displayedGameMode.levelUnlock;
    }
    private Color GetButtonColor()
    {
        GetButtonColor(out cachedButtonColor);
        return cachedButtonColor;
    }
    private void GetButtonColor(out Color color)
    {
        bool isDisplayingCurrentGamemode = GameModeManager.CurrentGameMode == displayedGameMode;
        color = button.image.color;
        // Only alpha changes; the color keeps the image's current RGB.
        color.a = isDisplayingCurrentGamemode ? selectedAlpha : initialAlpha;
    }
}
