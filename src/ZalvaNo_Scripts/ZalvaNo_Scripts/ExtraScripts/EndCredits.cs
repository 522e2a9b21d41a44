/*
 * Runs the end credits scene: it fills a text block with localized credits, places it just below
 * the scroll area and tweens the scroll container up to zero at a constant speed. When the tween
 * ends, or the pause action is pressed, it loads the title scene. Holding the continue action
 * speeds the scroll up. Credits music starts unless the static DontPlayMusic flag was set, and
 * that flag is cleared after each use.
 */
using DG.DeAudio;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.SceneManagement;
using Udar.SceneManager;

public class EndCredits : MonoBehaviour
{
    [SerializeField]
    private SceneField titleScreen;

    [SerializeField]
    private GameObject textScroll;

    [SerializeField]
    private TextMeshProUGUI creditsText;

    [SerializeField]
    private LocalizedString creditsLocalizedString;
    
    [SerializeField]
    private LocalizedString demoFinalPhrases;
    public float fastForwardMultiplier = 2f;

    public float scrollSpeed;

    [SerializeField]
    private DeAudioClipData creditsMusic;

    public static bool DontPlayMusic;

    private Tween scrollTween;
    private bool isAboutToLoadTitleScreen = false;

    // Start is called before the first frame update
    private void Start()
    {
        creditsText.text = creditsLocalizedString.GetLocalizedString();
        // Sets the rect height to the text's preferred height, so the scroll covers the whole
        // credits. The demo lines appended below are added after this sizing.
        creditsText.GetComponent<RectTransform>().sizeDelta = new Vector2(creditsText.GetComponent<RectTransform>().sizeDelta.x, creditsText.preferredHeight);

        creditsText.GetComponent<RectTransform>().anchoredPosition = new Vector2(creditsText.GetComponent<RectTransform>().anchoredPosition.x, -textScroll.GetComponent<RectTransform>().rect.height);

        // Only add it if the release is the demo
        if (ConstantsManager.DemoConfig.IsDemoVersion)
        {
            creditsText.text += "\n\n" + demoFinalPhrases.GetLocalizedString();
        }

        Time.timeScale = 1f;

        // Speed-based, so scrollSpeed is units per second: 1000 units at 50 takes 20 s, or 10 s
        // with the 2x fast-forward. SetUpdate(true) keeps it running regardless of Time.timeScale.
        scrollTween = textScroll.transform.DOLocalMoveY(0, scrollSpeed)
            .SetEase(Ease.Linear).OnComplete(LoadTitleScreen).SetUpdate(true).SetSpeedBased(true);

        if (!DontPlayMusic)
        {
            DeAudioManager.FadeSourcesOut(1f);
            DeAudioManager.Play(creditsMusic);
        }
        // The flag suppresses music for one run only and is reset whether or not it was set.
        DontPlayMusic = false;
    }

    // Update is called once per frame
    private void Update()
    {
        scrollTween.timeScale = InputManager.ContinueDialogueAction.IsPressed()
            ? fastForwardMultiplier
            : 1f;

        if (InputManager.PauseMapAction.WasPerformedThisFrame())
            LoadTitleScreen();
    }

    /// <summary>
    /// The flag makes the scene load happen once, even if the tween ends and the pause action fires
    /// in the same run.
    /// </summary>
    private void LoadTitleScreen()
    {
        if (isAboutToLoadTitleScreen)
        {
            return;
        }
        
        creditsMusic.GetAudioSource()?.FadeOut(1, true);
        SceneManager.LoadScene(titleScreen.BuildIndex);
        isAboutToLoadTitleScreen = true;
    }
}
