/*
 * Drives a scripted tutorial for one battle, active only while the diary progression is in
 * tutorial mode at event index 4. Start launches three phases in strict order, and each waits on
 * battle state (creature counts, turn count, the player's item list, a creature's health) before
 * showing localized messages that highlight board elements or the backpack. Along the way the
 * phases give the player items and talent mutagens, and toggle blockEndTurnButton, which Update
 * folds into the end-turn lock every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DisplayScripts;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class FifthBattleTutorial : MonoBehaviour
{
    [SerializeField] private List<UnityEngine.Localization.LocalizedString> attackMinusMessages = new();
    [SerializeField] private List<UnityEngine.Localization.LocalizedString> defensePlusMessages = new();
    [SerializeField] private List<UnityEngine.Localization.LocalizedString> poisonMessages = new();
    [SerializeField] private List<ItemScriptableObject> itemsToGiveForSecondWave = new();
    [SerializeField] private TalentScriptableObject venomCureTalent;
    [SerializeField] private RectTransform backpack;
    
    /// <summary>
    /// Assigned in Awake, so other components can reach it from their own Start onwards; a later
    /// awakened instance overwrites it.
    /// </summary>
    public static FifthBattleTutorial Instance;
    private BattleManager battleManager;
    /// <summary>
    /// Set by the phases to keep the end-turn button locked while messages show, regardless of
    /// pending attacks.
    /// </summary>
    private bool blockEndTurnButton;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        // battleManager is assigned only on this path; Update repeats the same check before
        // reading it.
        if(!ShouldPlayThisTutorial())
        {
            return;
        }
        
        battleManager = FindFirstObjectByType<BattleManager>();
        ShowTutorial();
    }
    
    private void Update()
    {
        if (!ShouldPlayThisTutorial())
        {
            return;
        }
        
        // Locked when the player has no pending attack or a phase holds the flag: 0 pending
        // attacks means locked; 2 pending with the flag false means unlocked.
        EndTurnButtonManager.Instance.isBlockedByTutorial = battleManager.BattleState.Player1State.PendingAttacks.Count == 0 || blockEndTurnButton;
    }

    /// <summary>
    /// Fire-and-forget from Start; because each phase is awaited, a later phase's wait condition is
    /// only checked once the earlier phase has returned.
    /// </summary>
    private async void ShowTutorial()
    {
        //Play attack minus tutorial
        await PlayAttackMinusTutorial();
        
        //play defense plus tutorial
        await PlayDefensePlusTutorial();
        
        //play poison tutorial
        await PlayPoisonTutorial();
    }

    /// <summary>
    /// Needs at least five attackMinusMessages; waits for two player creatures, then frees only the
    /// left holder before the messages.
    /// </summary>
    private async UniTask PlayAttackMinusTutorial()
    {
        //hide holders
        HoldersDisplayManager.Instance.leftBlockedByTutorial = true;
        HoldersDisplayManager.Instance.rightBlockedByTutorial = true;
        UndoButtonDisplayer.Instance.isBlockedByTutorial = true;
        blockEndTurnButton = true;

        //wait for 2 creatures to be on the board
        await UniTask.WaitUntil(() => battleManager.BattleState.Player1State.BoardCreatures.Values.Count >= 2);

        await UniTask.WaitForSeconds(0.5f);
        HoldersDisplayManager.Instance.leftBlockedByTutorial= false; //Activate deck button

        //Show attack messages
        await BattleTutorialManager.Instance.ShowTutorialMessage(attackMinusMessages[0].GetLocalizedString(), BattleTutorialManager.TextPosition.Top);
        await BattleTutorialManager.Instance.ShowTutorialMessage(attackMinusMessages[1].GetLocalizedString(), BattleTutorialManager.TextPosition.Right, backpack);
        
        //wait for player to open backpack
        await UniTask.WaitUntil(() => battleManager.BattleState.Player1State.Items.Count == 0);
        // The lock stays set through the three highlighted messages and is released after the last
        // one.
        blockEndTurnButton = true;
        
        //highlight cards
        List<RectTransform> highlightedTokens = new();
        List<RectTransform> highlightedCards = new();
        
        // For every creature of GetPlayerState(false), collects its card rectangle and the
        // TokenDisplayManager rectangle inside it; message 2 highlights the tokens, message 3 the
        // cards.
        foreach (CreatureInstance creature in battleManager.BattleState.GetPlayerState(false).BoardCreatures.Values)
        {
            RectTransform cardRect = battleManager.boardDisplayManager.GetCardRectTransform(creature);
            TokenDisplayManager tokenDisplayManager = cardRect.GetComponentInChildren<TokenDisplayManager>();
            highlightedCards.Add(cardRect);
            
            highlightedTokens.Add(tokenDisplayManager.GetComponent<RectTransform>());
        }
        
        await BattleTutorialManager.Instance.ShowTutorialMessage(attackMinusMessages[2].GetLocalizedString(), BattleTutorialManager.TextPosition.Right, highlightedTokens.ToArray());
        await BattleTutorialManager.Instance.ShowTutorialMessage(attackMinusMessages[3].GetLocalizedString(), BattleTutorialManager.TextPosition.Bottom, highlightedCards.ToArray());
        await BattleTutorialManager.Instance.ShowTutorialMessage(attackMinusMessages[4].GetLocalizedString(), BattleTutorialManager.TextPosition.Top);

        blockEndTurnButton = false;
    }
    
    /// <summary>
    /// Starts once TurnCount reaches 1 and the player has a creature on the board again.
    /// </summary>
    private async UniTask PlayDefensePlusTutorial()
    {
        //wait for second wave
        await UniTask.WaitUntil(() => battleManager.BattleState.TurnCount >= 1 && battleManager.BattleState.Player1State.BoardCreatures.Count > 0);
        blockEndTurnButton = true;
        await UniTask.WaitForSeconds(1.2f);

        //give the player the items for the second wave
        foreach (var item in itemsToGiveForSecondWave)
        {
            battleManager.AddItem(new ItemInstance(item), battleManager.BattleState.Player1State);
        }
        
        //highlight talents
        List<SimpleVerticalLayout> talentsParent = new();
        List<RectTransform> highlightedTalents = new();
        
        // Only creatures with talents contribute: with three creatures of which one has none, two
        // talent displays are highlighted. At least one must qualify, because the colours are read
        // from the first entry.
        foreach (CreatureInstance creature in battleManager.BattleState.GetPlayerState(false).BoardCreatures.Values)
        {
            if (creature.TalentInstances.Count == 0)
                continue;
            
            RectTransform cardRect = battleManager.boardDisplayManager.GetCardRectTransform(creature);
            TalentDisplayer tokenDisplayManager = cardRect.GetComponentInChildren<TalentDisplayer>();
            highlightedTalents.Add(tokenDisplayManager.GetComponent<RectTransform>());
            
            talentsParent.Add(tokenDisplayManager.transform.parent.GetComponent<SimpleVerticalLayout>());
        }

        //disable SimpleVerticalLayout
        talentsParent.ForEach(x => x.enabled = false);
        
        //Make all talent perpetually highlighted
        //get first BetterButton
        var initialColors = highlightedTalents[0].GetComponent<BetterButton>().colors;
        
        highlightedTalents.ForEach(x =>
        {
            // Normal and disabled states both take the selected colour, so the talent looks
            // selected either way; the other ColorBlock fields keep their struct defaults until
            // the saved block is put back below.
            x.GetComponent<BetterButton>().colors = new ColorBlock()
            {
                normalColor = initialColors.selectedColor,
                disabledColor = initialColors.selectedColor,
                colorMultiplier = 1f
            };
        });
        
        //Show messages
        await BattleTutorialManager.Instance.ShowTutorialMessage(defensePlusMessages[0].GetLocalizedString(), BattleTutorialManager.TextPosition.Bottom, highlightedTalents.ToArray());
        await BattleTutorialManager.Instance.ShowTutorialMessage(defensePlusMessages[1].GetLocalizedString(), BattleTutorialManager.TextPosition.Right, backpack);

        //restore
        talentsParent.ForEach(x => x.enabled = true);
        highlightedTalents.ForEach(x =>
        {
            x.GetComponent<BetterButton>().colors = initialColors;
        });
        
        //wait for player to open backpack
        await UniTask.WaitUntil(() => battleManager.BattleState.Player1State.Items.Count == 0);
        // The end turn is released only after every given item has left the player's item list.
        blockEndTurnButton = false;
    }
    
    /// <summary>
    /// Needs TurnCount of 2 and a player creature; First throws on an empty sequence, so
    /// GetPlayerState(false) must have a creature here.
    /// </summary>
    private async UniTask PlayPoisonTutorial()
    {
        //wait for third wave
        await UniTask.WaitUntil(() => battleManager.BattleState.TurnCount >= 2 && battleManager.BattleState.Player1State.BoardCreatures.Count > 0);
        blockEndTurnButton = true;
        await UniTask.WaitForSeconds(1.2f);

        //highlight an attack
        var enemyCreature = battleManager.BattleState.GetPlayerState(false).BoardCreatures.Values.First();
        var attacks = battleManager.boardDisplayManager.GetCardRectTransform(enemyCreature).gameObject.GetComponentsInChildren<AttackDisplayer>();
        var attackToHighlight = attacks[0];
        
        //Show first messages
        await BattleTutorialManager.Instance.ShowTutorialMessage(poisonMessages[0].GetLocalizedString(), BattleTutorialManager.TextPosition.Right, attackToHighlight.GetComponent<RectTransform>());
        await BattleTutorialManager.Instance.ShowTutorialMessage(poisonMessages[1].GetLocalizedString(), BattleTutorialManager.TextPosition.Top, backpack);
        
        //Give the player one venom cure mutagen per creature on the board
        var creaturesNb = battleManager.BattleState.Player1State.BoardCreatures.Count;
        // One mutagen per player creature counted at this moment: three creatures give three
        // items.
        for (int i = 0; i < creaturesNb; i++)
        {
            GiveTalentMutagen(venomCureTalent);
        }
        
        await UniTask.WaitUntil(() => battleManager.BattleState.Player1State.Items.Count == 0);
        blockEndTurnButton = false;
        
        //wait until enemy is damaged and until the turn is over
        await UniTask.WaitUntil(() => enemyCreature.CurrentHealth < enemyCreature.MaxHealth);
        // The health check confirms the highlighted creature took damage; the last messages then
        // wait for the turn to end with the player still holding a creature.
        await UniTask.WaitUntil(() => battleManager.IsTurnInProgress == false && battleManager.BattleState.Player1State.BoardCreatures.Count > 0);

        
        //Show last messages
        await BattleTutorialManager.Instance.ShowTutorialMessage(poisonMessages[2].GetLocalizedString(), BattleTutorialManager.TextPosition.Right, attackToHighlight.GetComponent<RectTransform>());
        await BattleTutorialManager.Instance.ShowTutorialMessage(poisonMessages[3].GetLocalizedString(), BattleTutorialManager.TextPosition.Right, attackToHighlight.GetComponent<RectTransform>());
    }
    
    /// <summary>
    /// Builds an item from the configured talent essence and sets its effect to infuse the given
    /// talent; that ItemEffect must be an EssenceItemEffect or the casts throw. The local
    /// battleManager shadows the field.
    /// </summary>
    private void GiveTalentMutagen(TalentScriptableObject talentScriptableObject)
    {
        var newItemInstance = new ItemInstance(ConstantsManager.BattleConfig.talentEssence);
        ((EssenceItemEffect)newItemInstance.ItemEffect).essenceType = EssenceItemEffect.EssenceType.Talent;
        ((EssenceItemEffect)newItemInstance.ItemEffect).talentToInfuse = new TalentInstance(talentScriptableObject, null, true);
        var battleManager = FindFirstObjectByType<BattleManager>();
        battleManager.AddItem(newItemInstance, battleManager.BattleState.Player1State);
    }
    
    /// <summary>
    /// False when no DiaryProgressionManager exists; otherwise true only in tutorial mode at event
    /// index 4.
    /// </summary>
    public bool ShouldPlayThisTutorial()
    {
        if(DiaryProgressionManager.Instance == null)
        {
            return false;
        }
        
        return DiaryProgressionManager.Instance.IsTutorial && DiaryProgressionManager.Instance.currentEventIndex == 4;
    }
}
