/*
 * Rebuilds the battle log page from the current BattleManager's history each time the bookmark is
 * pressed, newest turn first. LoadPage clears the page, then for each turn writes a numbered title
 * and walks the turn's actions, inserting phase subtitles and routing each action's description
 * into a move box or a plain text block. A move box gathers the lines that follow a used move
 * until the next box or phase break, and consecutive simultaneous attacks share one box. The page
 * panel is resized once all entries exist.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class BattleLogDisplayer : MonoBehaviour
{
    [SerializeField] private Scrollbar scrollbar = null;
    [SerializeField] private RectTransform fullPageParent = null;
    [SerializeField] private GameObject turnTitlePrefab = null;
    [SerializeField] private GameObject turnSubtitlePrefab = null;
    [SerializeField] private GameObject turnActionTextPrefab = null;
    [SerializeField] private GameObject moveBoxPrefab = null;
    [SerializeField] private GameObject emptySpacePrefab = null;
    public LocalizedString strategyPhaseTitle = null;
    public LocalizedString attackPhaseTitle = null;
    public LocalizedString endOfTurnTitle = null;
    public LocalizedString turnNumberTitle = null;

    /// <summary>
    /// Turns sorted by descending turn number; empty when no BattleManager is found.
    /// </summary>
    private List<BattleHistory.TurnHistory> battleHistory = new List<BattleHistory.TurnHistory>();

    private PanelSizeAdjuster fullPageParentPanelSizeAdjuster = null;

    void Start()
    {
        fullPageParentPanelSizeAdjuster = fullPageParent.GetComponent<PanelSizeAdjuster>();
    }

    public void OnPressedBookmark()
    {
        LoadPage();
    }

    private void LoadPage()
    {
        RefreshBattleHistory();
        for (int i = 0; i < fullPageParent.childCount; i++)
        {
            Destroy(fullPageParent.GetChild(i).gameObject);
        }
        for (int i = 0; i < battleHistory.Count; i++)
        {
            BattleHistory.TurnHistory turnHistory = battleHistory[i];
            GenerateTurnTitle(turnHistory.Turn);
            bool hasGeneratedStrategySubtitle = false;
            bool hasGeneratedAttackSubtitle = false;
            // These two point at where descriptions are appended; setting one to null forces a
            // fresh block or box for the next line.
            TextMeshProUGUI lastTurnActionText = null;
            UsedMoveDisplayBox lastMoveBox = null;
            // A used move joins the previous box only when both the move and that box are
            // simultaneous attacks; the box then gains the move's description on its title.
            bool ShouldCreateNewMoveBox(BattleHistory.UseMoveTurnAction turnAction)
            {
                if (lastMoveBox != null && turnAction.IsSimultaneousAttack && lastMoveBox.isSimultaneousAttack)
                {
                    return false;
                }
                return true;
            }
            int actionIndex = -1;
            // Example: actions PrepareLane, UseMove (simultaneous), UseMove (simultaneous),
            // another action, OnEndTurn. PrepareLane first adds the strategy subtitle, since it is
            // not a move, then the attack subtitle, and its text goes in a new plain block; the
            // first move opens a box, the second appends to that box's title, the next action adds
            // a content line, and the final OnEndTurn adds nothing.
            foreach (BattleHistory.AbstractTurnAction turnAction in turnHistory.turnActions)
            {
                actionIndex++;
                // The strategy subtitle appears before the first non-move action, even if moves
                // came earlier in the turn.
                if (!hasGeneratedStrategySubtitle && turnAction is not BattleHistory.UseMoveTurnAction)
                {
                    GenerateTurnSubtitle(strategyPhaseTitle.GetLocalizedString());
                    hasGeneratedStrategySubtitle = true;
                }
                if(!hasGeneratedAttackSubtitle && turnAction is BattleHistory.PrepareLaneTurnAction)
                {
                    GenerateTurnSubtitle(attackPhaseTitle.GetLocalizedString());
                    hasGeneratedAttackSubtitle = true;
                    // Marking strategy as done stops a strategy subtitle from appearing below the
                    // attack phase.
                    hasGeneratedStrategySubtitle = true;
                    lastTurnActionText = null;
                }
                if(turnAction is BattleHistory.OnEndTurnTurnAction)
                {
                    // End of turn adds a subtitle only when more actions follow it, and also
                    // closes the move box then; its own description is never written.
                    if(actionIndex != turnHistory.turnActions.Count - 1)
                    {
                        lastMoveBox = null;
                        GenerateTurnSubtitle(endOfTurnTitle.GetLocalizedString());
                    }
                    continue;
                }
                if (turnAction is BattleHistory.PrepareLaneTurnAction)
                {
                    // Closing the box sends this line and the following non-move lines to a text
                    // block instead of the previous move's content.
                    lastMoveBox = null;
                }
                if (turnAction is BattleHistory.UseMoveTurnAction useMoveTurnAction && ShouldCreateNewMoveBox(useMoveTurnAction))
                {
                    lastMoveBox = GenerateMoveBox(useMoveTurnAction);
                    lastTurnActionText = null;
                    continue;
                }
                if (lastMoveBox != null)
                {
                    // Empty descriptions add nothing, not even a newline.
                    if (turnAction.Description != "")
                    {
                        if(turnAction is BattleHistory.UseMoveTurnAction)
                        {
                            lastMoveBox.title.text += " " + turnAction.Description;
                        }
                        else
                        {
                            lastMoveBox.content.text += turnAction.Description + "\n";
                        }
                    }
                    continue;
                }
                // The plain block is created on demand, even if the description that reaches it
                // turns out empty.
                if (lastTurnActionText == null)
                {
                    lastTurnActionText = GenerateTurnActionText();
                }
                if (turnAction.Description != "")
                {
                    lastTurnActionText.text += turnAction.Description + "\n";
                }

            }
        }
        fullPageParentPanelSizeAdjuster.RefreshPanelSize();
    }
    private TextMeshProUGUI GenerateTurnTitle(int turnIndex)
    {
        TextMeshProUGUI title = Instantiate(turnTitlePrefab, fullPageParent).GetComponent<TextMeshProUGUI>();
        // Turns are zero-based, so turn 0 is shown as 1; the localized string's number variable is
        // set before the text is read.
        EffectsAPI.SetLocalizedStringVariable(turnNumberTitle, "number", (turnIndex + 1).ToString());
        title.text = turnNumberTitle.GetLocalizedString();
        return title;
    }
    private TextMeshProUGUI GenerateTurnSubtitle(string subtitle)
    {
        TextMeshProUGUI title = Instantiate(turnSubtitlePrefab, fullPageParent).GetComponent<TextMeshProUGUI>();
        title.text = subtitle;
        return title;
    }
    private TextMeshProUGUI GenerateTurnActionText()
    {
        TextMeshProUGUI turnActionText = Instantiate(turnActionTextPrefab, fullPageParent).GetComponent<TextMeshProUGUI>();
        turnActionText.text = "";
        return turnActionText;
    }

    private UsedMoveDisplayBox GenerateMoveBox(BattleHistory.UseMoveTurnAction useMoveTurnAction)
    {
        GameObject moveBox = Instantiate(moveBoxPrefab, fullPageParent);
        // A spacer follows each move box on the page.
        GameObject emptySpace = Instantiate(emptySpacePrefab, fullPageParent);
        UsedMoveDisplayBox usedMoveDisplayBox = new UsedMoveDisplayBox
        {
            box = moveBox,
            moveUsed = useMoveTurnAction.MoveUsed,
            title = moveBox.GetComponentsInChildren<TextMeshProUGUI>()[0],

        };
        usedMoveDisplayBox.title.GetComponent<TextSizeAdjuster>().RefreshSize();
        // The title is the first TextMeshProUGUI found under the box and the content the second,
        // so the prefab must keep that order.
        usedMoveDisplayBox.content = moveBox.GetComponentsInChildren<TextMeshProUGUI>()[1];
        usedMoveDisplayBox.content.GetComponent<TextSizeAdjuster>().RefreshSize();
        usedMoveDisplayBox.title.text = useMoveTurnAction.Description;
        usedMoveDisplayBox.content.text = "";
        moveBox.GetComponent<PanelSizeAdjuster>().RefreshPanelSize();
        usedMoveDisplayBox.isSimultaneousAttack = useMoveTurnAction.IsSimultaneousAttack;
        return usedMoveDisplayBox;
    }

    private void RefreshBattleHistory()
    {

        BattleManager battleManager = FindFirstObjectByType<BattleManager>();
        if (battleManager == null)
        {
            if(battleHistory == null)
            {
                battleHistory = new List<BattleHistory.TurnHistory>();
            }
            battleHistory.Clear();
            return;
        }
        battleHistory = battleManager.BattleState.BattleHistory.GetAllTurnsHistory();
        battleHistory.Sort((BattleHistory.TurnHistory x, BattleHistory.TurnHistory y) =>
        {
            // Comparing y to x sorts in descending order, newest turn first.
            return y.Turn.CompareTo(x.Turn);

        });
    }


    /// <summary>
    /// Bookkeeping for the move box currently open on the page; isSimultaneousAttack decides
    /// whether the next move merges into it.
    /// </summary>
    private class UsedMoveDisplayBox
    {
        public AttackInstance moveUsed;
        public GameObject box;
        public TextMeshProUGUI title;
        public TextMeshProUGUI content;
        public bool isSimultaneousAttack;
    }
}
