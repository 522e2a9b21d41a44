/*
 * Slides a panel showing the number of upcoming enemies in or out each frame, based on a tutorial
 * block and whether the board is in normal display mode. The count changes only when
 * RefreshEnemyRemainingCounter is called with a battle state. ShowRemainingEnemies opens a card
 * selection menu over the second player's draw pile and sets IsMenuOpen while it awaits the menu.
 */
using DG.Tweening;
using DisplayScripts;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using static DisplayScripts.CardSelectionMenu;

public class UpcomingEnemyDisplayer : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI enemyRemainingCounterText;
    [SerializeField]
    private BoardDisplayManager boardDisplayManager;
    [SerializeField]
    private BattleManager battleManager;
    [SerializeField]
    private LocalizedString enemyRemainingCounterString;
    [SerializeField]
    private LocalizedString noUpcomingEnemiesString;

    public GameObject inspectEnemiesParent;
    public Vector2 buttonAwayDisplacement;

    public float moveAwayDuration = 0.35f;
    public float moveInDuration = 0.35f;
    /// <summary>
    /// Starts true, so a hidden state on the first frame starts the move-away tween.
    /// </summary>
    private bool isButtonShown = true;

    private Vector2 initialParentLocalPosition;

    public bool blockedByTutorial;

    public static UpcomingEnemyDisplayer Instance { get; private set; }
    public bool IsMenuOpen { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        initialParentLocalPosition = inspectEnemiesParent.transform.localPosition;
    }

    private void Update()
    {
        if (CanShowRemainingEnemies())
        {
            MoveIn();
        }
        else
        {
            MoveAway();
        }
    }

    public void RefreshEnemyRemainingCounter(BattleState battleState)
    {
        // The count is the number of cards in the second player's draw pile.
        int upcomingEnemiesCount = battleState.Player2State.DrawPile.Count;

        enemyRemainingCounterText.text = $"{upcomingEnemiesCount}";
    }

    private bool CanShowRemainingEnemies()
    {
        if (blockedByTutorial)
        {
            return false;
        }

        return boardDisplayManager.CurrentDisplayMode == BoardDisplayManager.DisplayMode.Normal;
    }

    /// <summary>
    /// Skips when already away; otherwise kills the running tween and slides on unscaled time so
    /// the move plays even when Time.timeScale is 0.
    /// </summary>
    public void MoveAway()
    {
        if (!isButtonShown)
        {
            return;
        }

        inspectEnemiesParent.transform.DOKill();
        inspectEnemiesParent.transform.DOLocalMove(initialParentLocalPosition + buttonAwayDisplacement, moveAwayDuration).SetUpdate(true);
        isButtonShown = false;
    }

    public void MoveIn()
    {
        if (isButtonShown)
        {
            return;
        }

        inspectEnemiesParent.transform.DOKill();
        inspectEnemiesParent.transform.DOLocalMove(initialParentLocalPosition, moveInDuration).SetUpdate(true);
        isButtonShown = true;
    }


    /// <summary>
    /// Clearing the flag first makes MoveIn restart the tween back to the starting position even if
    /// the panel is already marked as shown.
    /// </summary>
    public void ForceMoveIn()
    {
        isButtonShown = false;
        MoveIn();
    }

    /// <summary>
    /// The method is async void, so the caller does not wait. IsMenuOpen and the open and close
    /// sounds bracket the awaited menu.
    /// </summary>
    public async void ShowRemainingEnemies()
    {
        if (!CanShowRemainingEnemies())
        {
            return;
        }

        // Maintain the order in which the AI is going to play the creatures
        var settings = new MenuSettings()
        {
            maxNumberOfCards = 0,
            title = enemyRemainingCounterString.GetLocalizedString(),
            allowNothingToShowText = true,
            nothingToShowTextOverride = noUpcomingEnemiesString
        };

        IsMenuOpen = true;
        SoundsManager.PlaySound(SoundsManager.SoundsHolder.openSpyglass);
        // Passes the draw pile itself so the menu lists the enemies in their draw order.
        await boardDisplayManager.cardSelectionMenu.AskForCardSelection(battleManager.BattleState.Player2State.DrawPile, settings);
        IsMenuOpen = false;
        SoundsManager.PlaySound(SoundsManager.SoundsHolder.closeSpyglass);
    }
}
