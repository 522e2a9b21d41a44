/*
 * Slides a button for inspecting the local player's newly tamed creatures on and off screen, and
 * opens those creatures in the card selection menu when the button is pressed. Start stores the
 * parent's resting local position and then offsets it by buttonAwayDisplacement. Each frame,
 * Update checks whether the creatures can be shown and tweens toward the matching position. A
 * static Instance is set in Awake.
 */
using DG.Tweening;
using DisplayScripts;
using UnityEngine.Localization;
using UnityEngine;

public class AllTamedCreaturesDisplayer : MonoBehaviour
{
    [SerializeField]
    private BoardDisplayManager boardDisplayManager;
    [SerializeField]
    private BattleManager battleManager;
    [SerializeField]
    private LocalizedString tamedEnemiesString;
    public GameObject inspectTamedCreaturesParent;

    public static AllTamedCreaturesDisplayer Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    public float moveAwayDuration = 0.35f;
    public float moveInDuration = 0.35f;
    public Vector2 buttonAwayDisplacement;
    private Vector2 initialParentLocalPosition;

    private void Start()
    {
        initialParentLocalPosition = inspectTamedCreaturesParent.transform.localPosition;
        inspectTamedCreaturesParent.transform.localPosition = initialParentLocalPosition + buttonAwayDisplacement;
    }
    private void Update()
    {
        if (CanShowNewlyTamedCreatures())
        {
            MoveIn();
        }
        else
        {
            MoveAway();
        }
    }

    public bool blockedByTutorial = false;

    /// <summary>
    /// Returns true only when no tutorial blocks the button, the local player has at least one
    /// newly tamed creature, and the board is in Normal display mode.
    /// </summary>
    private bool CanShowNewlyTamedCreatures()
    {
        if (blockedByTutorial)
        {
            return false;
        }
        if (battleManager.BattleState.Player1State.NewlyTamedCreatures.Count == 0)
        {
            return false;
        }
        if (boardDisplayManager.CurrentDisplayMode != BoardDisplayManager.DisplayMode.Normal)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Holds the last requested state rather than the actual position. MoveAway and MoveIn return
    /// early when it already matches, so Update can call them every frame without restarting the
    /// tween.
    /// </summary>
    bool isButtonShown = true;

    public void MoveAway()
    {
        if (!isButtonShown)
        {
            return;
        }
        // Kills any running move tween on the transform first, so a slide still in progress does
        // not fight the new one.
        inspectTamedCreaturesParent.transform.DOKill();
        inspectTamedCreaturesParent.transform.DOLocalMove(initialParentLocalPosition + buttonAwayDisplacement, moveAwayDuration);
        isButtonShown = false;
    }

    public void MoveIn()
    {
        if (isButtonShown)
        {
            return;
        }
        inspectTamedCreaturesParent.transform.DOKill();
        inspectTamedCreaturesParent.transform.DOLocalMove(initialParentLocalPosition, moveInDuration);
        isButtonShown = true;
    }

    public void ShowTamedCreatures()
    {
        // Checks the same conditions as Update, so pressing the button while it is sliding away
        // does nothing.
        if (!CanShowNewlyTamedCreatures())
        {
            return;
        }
        var settings = new CardSelectionMenu.MenuSettings() { maxNumberOfCards = 0, title = tamedEnemiesString.GetLocalizedString() };
        SoundsManager.PlaySound(SoundsManager.SoundsHolder.openPile);
        boardDisplayManager.cardSelectionMenu.AskForCardSelection(battleManager.BattleState.Player1State.NewlyTamedCreatures, settings);
    }
}
