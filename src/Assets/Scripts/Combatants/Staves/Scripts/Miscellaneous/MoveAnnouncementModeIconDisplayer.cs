/*
 * Slides a button that cycles the skip-turn mode in while a turn is in progress and the tutorial
 * does not block it, and out otherwise. Instance is set in Awake. Update does nothing while time
 * scale is below 0.1. The button's sprite and sprite state come from the visual state at the index
 * of the current mode.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MoveAnnouncementModeIconDisplayer : MonoBehaviour
{
    public GameObject buttonParent;
    Button actualButton;
    
    public Vector2 buttonAwayDisplacement;
    Vector2 initialParentLocalPosition;

    public float moveAwayDuration = 0.35f;
    public float moveInDuration = 0.35f;


    public bool blockedByTutorial;

    /// <summary>
    /// Starts true to match the button's initial position, so the first MoveIn has no effect.
    /// </summary>
    bool isButtonShown = true;

    [SerializeField] List<ButtonVisualState> buttonVisualStates = new();
    
    [SerializeField] BattleManager battleManager;

    public static MoveAnnouncementModeIconDisplayer Instance { get; private set; }
    public bool IsMenuOpen { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        initialParentLocalPosition = buttonParent.transform.localPosition;
        actualButton = buttonParent.GetComponentInChildren<Button>();
        RefreshButtonAppearance();
    }

    void Update()
    {
        if(Time.timeScale < 0.1f)
            return;
        
        if(CanShowButton())
        {
            MoveIn();
            // The appearance is refreshed every frame while the button can be shown, so mode
            // changes made elsewhere appear.
            RefreshButtonAppearance();
        }
        else
        {
            MoveAway();
        }
    }

    bool CanShowButton()
    {
        if(blockedByTutorial)
            return false;
        
        return battleManager.IsTurnInProgress;
    }

    public void MoveAway()
    {
        if(isButtonShown == false)
            return;

        // Stops any tween in flight so the move starts from the current position.
        buttonParent.transform.DOKill();
        buttonParent.transform.DOLocalMove(initialParentLocalPosition + buttonAwayDisplacement, moveAwayDuration);
        
        isButtonShown = false;
    }

    public void MoveIn()
    {
        if(isButtonShown)
            return;
        
        buttonParent.transform.DOKill();
        buttonParent.transform.DOLocalMove(initialParentLocalPosition, moveInDuration);
        
        isButtonShown = true;
    }

    public void ToggleMoveAnnouncementMode()
    {
        // Steps the mode by one modulo 3, so 0 goes to 1, 1 to 2 and 2 back to 0. The current
        // value is read from FullscreenCreatureBarDisplayer.
        AutoSkipTurnInjector.SetSkipTurnMode((AutoSkipTurnInjector.SkipTurnMode)(((int)FullscreenCreatureBarDisplayer.currentSkipTurnMode + 1) % 3), true);
        RefreshButtonAppearance();
    }

    void RefreshButtonAppearance()
    {
        AutoSkipTurnInjector.SkipTurnMode skipTurnMode = FullscreenCreatureBarDisplayer.currentSkipTurnMode;
        // The list needs an entry for every mode value, in enum order. A shorter list throws here.
        actualButton.image.sprite = buttonVisualStates[(int)skipTurnMode].sprite;
        actualButton.spriteState = buttonVisualStates[(int)skipTurnMode].spriteState;
    }

    [Serializable]
    struct ButtonVisualState
    {
        public Sprite sprite;
        public SpriteState spriteState;
    }
}
