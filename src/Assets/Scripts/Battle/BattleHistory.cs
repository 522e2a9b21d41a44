/*
 * Records what happens in a battle as an ordered log of turn actions, grouped by the turn count
 * read from the shared BattleState. Each Register method resolves the current turn through
 * GetCurrentTurnHistory, which creates that turn's entry on first use, and then appends one action
 * object. RegisterAddedToken is the exception: it may merge into the previous entry. Each action
 * builds its display text in its Description property from localized strings in the battle config,
 * with sprite tags in front. PrepareLaneTurnAction is the exception: it builds its text once, when
 * it is constructed. BattleHistorySnapshot and TurnHistorySnapshot capture the dictionary and list
 * contents so an earlier state can be put back with Restore.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BattleHistory
{
    /// <summary>
    /// Supplies TurnCount, which picks the turn that every Register call writes to. It is also used
    /// to decide which item uses belong to player 1.
    /// </summary>
    private BattleState battleState;
    public BattleHistory(BattleState battleManager)
    {
        this.battleState = battleManager;
    }

    /// <summary>
    /// Maps a turn count to that turn's history. Entries exist only for turns where something was
    /// registered or GetCurrentTurnHistory was called. BattleHistorySnapshot.Restore replaces the
    /// whole dictionary.
    /// </summary>
    private Dictionary<int, TurnHistory> allTurnsHistory = new Dictionary<int, TurnHistory>();
    /// <summary>
    /// Holds everything registered during one turn. The public lists can be reassigned by
    /// TurnHistorySnapshot.Restore, so callers should not keep references to them across a restore.
    /// </summary>
    public class TurnHistory
    {
        private int turn;

        public int Turn
        {
            get { return turn; }
        }

        /// <summary>
        /// damageContexts and movesUsed hold the raw records, while turnActions is the
        /// chronological display log. That log also gets an entry for each damage and move added
        /// here.
        /// </summary>
        public List<DamageContext> damageContexts = new List<DamageContext>();
        public List<AttackInstance> movesUsed = new List<AttackInstance>();
        public List<AbstractTurnAction> turnActions = new List<AbstractTurnAction>();

        public TurnHistory(int turn)
        {
            this.turn = turn;
        }

        /// <summary>
        /// Captures which entries one TurnHistory's three lists held. The DamageContext,
        /// AttackInstance and action objects themselves are not copied.
        /// </summary>
        public class TurnHistorySnapshot
        {
            private readonly List<DamageContext> damageContexts = new List<DamageContext>();
            private readonly List<AttackInstance> movesUsed = new List<AttackInstance>();
            private readonly List<AbstractTurnAction> turnActions = new List<AbstractTurnAction>();

            /// <summary>
            /// AddRange copies the references into new lists, so later Adds to the live TurnHistory
            /// do not show up in the snapshot.
            /// </summary>
            public TurnHistorySnapshot(TurnHistory turnHistory)
            {
                damageContexts.AddRange(turnHistory.damageContexts);
                movesUsed.AddRange(turnHistory.movesUsed);
                turnActions.AddRange(turnHistory.turnActions);
            }
            
            /// <summary>
            /// Puts the snapshot's lists back on the given TurnHistory. Any entries added to it
            /// after the snapshot was taken are dropped.
            /// </summary>
            public void Restore(TurnHistory turnHistory)
            {
                turnHistory.damageContexts = damageContexts;
                turnHistory.movesUsed = movesUsed;
                turnHistory.turnActions = turnActions;
            }
        }
    }
    
    /// <summary>
    /// Captures the set of turns and, for each turn, a TurnHistorySnapshot, so Restore can roll
    /// back both new turns and new entries within existing turns.
    /// </summary>
    public class BattleHistorySnapshot
    {
        private readonly Dictionary<int, TurnHistory> allTurnsHistory = new Dictionary<int, TurnHistory>();
        /// <summary>
        /// Keyed by the TurnHistory object itself. Restore finds each turn's list snapshot by the
        /// same instance it stored in allTurnsHistory.
        /// </summary>
        private Dictionary<TurnHistory, TurnHistory.TurnHistorySnapshot> turnHistorySnapshots = new Dictionary<TurnHistory, TurnHistory.TurnHistorySnapshot>();

        /// <summary>
        /// Fills both dictionaries in the same loop, so every TurnHistory in allTurnsHistory has a
        /// matching list snapshot.
        /// </summary>
        public BattleHistorySnapshot(BattleHistory battleHistory)
        {
            foreach (KeyValuePair<int, TurnHistory> pair in battleHistory.allTurnsHistory)
            {
                allTurnsHistory.Add(pair.Key, pair.Value);
                turnHistorySnapshots.Add(pair.Value, new TurnHistory.TurnHistorySnapshot(pair.Value));
            }
        }

        /// <summary>
        /// After the dictionary is swapped in, turns first created after the snapshot are gone.
        /// Every remaining key was added in the constructor, so the turnHistorySnapshots lookup
        /// always finds an entry.
        /// </summary>
        public void Restore(BattleHistory battleHistory)
        {
            battleHistory.allTurnsHistory = allTurnsHistory;
            foreach (KeyValuePair<int, TurnHistory> pair in battleHistory.allTurnsHistory)
            {
                turnHistorySnapshots[pair.Value].Restore(pair.Value);
            }
        }
    }
    
    /// <summary>
    /// Writes to both lists of the same turn. GetCurrentTurnHistory is called twice, so both writes
    /// land in one entry only if TurnCount does not change between them.
    /// </summary>
    public void RegisterDamageContext(DamageContext damageContext)
    {
        GetCurrentTurnHistory().damageContexts.Add(damageContext);
        GetCurrentTurnHistory().turnActions.Add(new TakeDamageTurnAction(damageContext));
    }

    /// <summary>
    /// The log entry takes its user from attackInstance.Owner. isSimultaneousAttack is stored only
    /// for consumers of UseMoveTurnAction.IsSimultaneousAttack.
    /// </summary>
    public void RegisterMoveUsed(AttackInstance attackInstance, bool isSimultaneousAttack)
    {
        GetCurrentTurnHistory().movesUsed.Add(attackInstance);
        GetCurrentTurnHistory().turnActions.Add(new UseMoveTurnAction(attackInstance.Owner, attackInstance, isSimultaneousAttack));
    }

    public void RegisterDialogue(string dialogue, IEffectSource effectSource)
    {
        GetCurrentTurnHistory().turnActions.Add(new DialogueTurnAction(dialogue, effectSource));
    }

    /// <summary>
    /// coupDeGrace is the damage that killed the creature. Its victim supplies the name shown in
    /// the death log.
    /// </summary>
    public void RegisterDeath(DamageContext coupDeGrace)
    {
        GetCurrentTurnHistory().turnActions.Add(new DeathTurnAction(coupDeGrace));
    }

    public void RegisterHeal(HealContext healContext)
    {
        GetCurrentTurnHistory().turnActions.Add(new HealTurnAction(healContext));
    }

    public void RegisterEndOfTurn()
    {
        GetCurrentTurnHistory().turnActions.Add(new OnEndTurnTurnAction());
    }

    /// <summary>
    /// Merges consecutive token gains into one log line. Example: two back-to-back calls each
    /// adding 1 of the same token to the same creature, with the same turn limit, leave one action
    /// with amount 2. Any other action registered in between starts a new entry.
    /// </summary>
    public void RegisterAddedToken(TokenContext tokenContext, CreatureInstance target, TokenInstance addedToken, int amount)
    {
        ObtainTokenTurnAction tokenTurnActionToAdd = new ObtainTokenTurnAction(tokenContext, target, addedToken, amount);

        // TakeLast(1).FirstOrDefault() yields null when this turn has no actions yet. In that case
        // the new action is simply added.
        AbstractTurnAction lastTurnAction = GetCurrentTurnHistory().turnActions.TakeLast(1).FirstOrDefault();
        if (lastTurnAction != null
            && lastTurnAction is ObtainTokenTurnAction
            && ((ObtainTokenTurnAction)lastTurnAction).CanBeCombinedWith(tokenTurnActionToAdd)
            )
        {
            ((ObtainTokenTurnAction)lastTurnAction).CombineWith(tokenTurnActionToAdd);
        }
        else
        {
            GetCurrentTurnHistory().turnActions.Add(tokenTurnActionToAdd);
        }
    }


    public void RegisterEnterBattle(CreatureInstance creature)
    {
        GetCurrentTurnHistory().turnActions.Add(new EnterBattleTurnAction(creature));
    }

    public void RegisterRetreat(CreatureInstance creature)
    {
        GetCurrentTurnHistory().turnActions.Add(new LeaveBattleTurnAction(creature));
    }

    /// <summary>
    /// Returns the action it added, so the caller can keep a reference to this log entry.
    /// </summary>
    public UseItemTurnAction RegisterItemUsed(ItemInstance itemUsed, CreatureInstance target)
    {
        UseItemTurnAction useItemTurnAction = new UseItemTurnAction(itemUsed, target);
        GetCurrentTurnHistory().turnActions.Add(useItemTurnAction);

        // Counts only UseItemTurnActions in the current turn whose item belongs to player 1's
        // state, and this includes the one just added. From the tenth such use onward, the unlock
        // is requested again on every further item use that turn.
        int amountOfPossibleUsablesDoneByLocalPlayer = GetCurrentTurnHistory().turnActions.Count(x => x is UseItemTurnAction useItemAction && battleState.IsStatePlayer1(useItemAction.ItemUsed.CurrentPlayerState));
        if (amountOfPossibleUsablesDoneByLocalPlayer >= 10)
        {
            AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.UseALotOfItemsInOneBattle);
        }

        return useItemTurnAction;
    }

    public void RegisterTamedCreature(CreatureInstance tamedCreature, float tamingChance, bool success)
    {
        GetCurrentTurnHistory().turnActions.Add(new TamedCreatureTurnAction(tamedCreature, tamingChance, success));
    }

    public void RegisterPrepareLane(int laneIndex, CreatureInstance player1Creature, CreatureInstance player2Creature)
    {
        GetCurrentTurnHistory().turnActions.Add(new PrepareLaneTurnAction(laneIndex, player1Creature, player2Creature));
    }

    /// <summary>
    /// Looks up the entry for battleState.TurnCount and creates an empty TurnHistory for that turn
    /// the first time it is asked for. So it never returns null, and calling it also records an
    /// empty turn.
    /// </summary>
    public TurnHistory GetCurrentTurnHistory()
    {
        int turnCount = this.battleState.TurnCount;

        if (!allTurnsHistory.ContainsKey(turnCount))
        {
            allTurnsHistory.Add(turnCount, new TurnHistory(turnCount));
        }
        return allTurnsHistory[turnCount];
    }

    /// <summary>
    /// Returns a new list, so callers cannot add or remove turns. The TurnHistory objects inside
    /// are the live ones.
    /// </summary>
    public List<TurnHistory> GetAllTurnsHistory()
    {
        return new List<TurnHistory>(allTurnsHistory.Values);
    }

    /// <summary>
    /// Base type for every log entry. Subclasses store references at registration time and, except
    /// PrepareLaneTurnAction, build their text only when Description is read.
    /// </summary>
    public abstract class AbstractTurnAction
    {
        /// <summary>
        /// Read from ConstantsManager on every access rather than stored, so each action uses
        /// whatever config is current when its text is built.
        /// </summary>
        protected BattleConfigScriptableObject battleConfig
        {
            get { return ConstantsManager.BattleConfig; }
        }

        public abstract string Description { get; }
    }


    public class UseMoveTurnAction : AbstractTurnAction
    {
        private CreatureInstance user;

        private AttackInstance moveUsed;
        private bool isSimultaneousAttack;

        public UseMoveTurnAction(CreatureInstance user, AttackInstance moveUsed, bool isSimultaneousAttack)
        {
            this.user = user;
            this.moveUsed = moveUsed;
            this.isSimultaneousAttack = isSimultaneousAttack;
        }

        /// <summary>
        /// The localized string in the config is shared by every UseMoveTurnAction, so its
        /// variables must be set right before GetLocalizedString. Names are read from user and
        /// moveUsed at that moment, not at registration.
        /// </summary>
        public override string Description
        {
            get
            {
                EffectsAPI.SetLocalizedStringVariable(battleConfig.useMoveLog, "user", user.CreatureName);
                EffectsAPI.SetLocalizedStringVariable(battleConfig.useMoveLog, "move", moveUsed.AttackName);
                string text = battleConfig.useMoveLog.GetLocalizedString();
                return text;
            }
        }

        public AttackInstance MoveUsed
        {
            get { return moveUsed; }
        }

        public bool IsSimultaneousAttack
        {
            get { return isSimultaneousAttack; }
        }
    }

    public class TakeDamageTurnAction : AbstractTurnAction
    {
        DamageContext damageContext;
        public TakeDamageTurnAction(DamageContext damageContext)
        {
            this.damageContext = damageContext;
        }

        public override string Description
        {
            get
            {
                // Hidden damage produces an empty line instead of a damage entry, while
                // damageContexts still keeps the record.
                if (damageContext.HideDamageNumber)
                {
                    return "";
                }

                EffectsAPI.SetLocalizedStringVariable(battleConfig.takeDamageLog, "creature", damageContext.victim.CreatureName);
                EffectsAPI.SetLocalizedStringVariable(battleConfig.takeDamageLog, "damage", damageContext.damageValue.ToString());
                var text = battleConfig.takeDamageLog.GetLocalizedString();

                return "<sprite name=log_damage> " + text;
            }
        }
    }

    public class DialogueTurnAction : AbstractTurnAction
    {
        string dialogue;
        IEffectSource effectSource;
        public DialogueTurnAction(string dialogue, IEffectSource effectSource)
        {
            this.dialogue = dialogue;
            this.effectSource = effectSource;
        }

        public override string Description
        {
            get
            {
                // Dialogue from a talent gets the talent sprite. Any other source, including null,
                // gets the generic message sprite.
                if (effectSource != null && effectSource is TalentInstance)
                {
                    return "<sprite name=log_talent> " + dialogue;
                }

                return "<sprite name=log_message> " + dialogue;
            }
        }
    }

    public class DeathTurnAction : AbstractTurnAction
    {
        private DamageContext coupDeGrace;
        public DeathTurnAction(DamageContext coupDeGrace)
        {
            this.coupDeGrace = coupDeGrace;
        }

        public override string Description
        {
            get
            {
                EffectsAPI.SetLocalizedStringVariable(
                    battleConfig.deathLog,
                    "creature",
                    coupDeGrace.victim.CreatureName);
                var text = battleConfig.deathLog.GetLocalizedString();

                // Death lines are wrapped in a dark red color tag after the sprite.
                return "<sprite name=log_dead> " + "<color=#8B0000>" + text + "</color>";
            }
        }
    }

    public class HealTurnAction : AbstractTurnAction
    {
        private HealContext healContext;
        public HealTurnAction(HealContext healContext)
        {
            this.healContext = healContext;
        }

        public override string Description
        {
            get
            {
                EffectsAPI.SetLocalizedStringVariable(battleConfig.healLog, "creature", healContext.target.CreatureName);
                EffectsAPI.SetLocalizedStringVariable(battleConfig.healLog, "number", healContext.recoveredHpAfterHeal.ToString());
                var text = battleConfig.healLog.GetLocalizedString();

                return "<sprite name=log_heal> " + text;
            }
        }
    }

    public class ObtainTokenTurnAction : AbstractTurnAction
    {
        private CreatureInstance target;
        private TokenContext tokenContext;

        private TokenInstance addedToken;
        private int amount;

        private bool isLimitedTurns = false;
        private int numberOfTurns = 0;

        public ObtainTokenTurnAction(TokenContext tokenContext, CreatureInstance target, TokenInstance addedToken, int amount)
        {
            this.tokenContext = tokenContext;
            this.target = target;
            this.addedToken = addedToken;
            this.amount = amount;
            // A NumberOfTurnsLeft of -1 is treated as having no turn limit. Both values are
            // captured now, so later changes to the token do not alter this entry's text or merge
            // checks.
            this.isLimitedTurns = addedToken.NumberOfTurnsLeft != -1;
            this.numberOfTurns = addedToken.NumberOfTurnsLeft;
        }

        public override string Description
        {
            get
            {
                // Returns an empty line when the token result reports zero tokens added or the
                // token is invisible. For a merged entry, only the tokenContext of the first
                // action is checked.
                if (tokenContext.tokenResult.AmountOfTokensAdded == 0
                    ||
                    addedToken.IsInvisible)
                {
                return "";
                }

                string tokenDescription = "<sprite name=log_token> ";

                // Uses the token's localized icon string when TokenStringIcon is set and yields a
                // value. Otherwise it falls back to TokenName.
                string tokenName = addedToken.TokenData.TokenStringIcon?.GetLocalizedString() ?? addedToken.TokenName;
                tokenDescription += $"{target.CreatureName}: +{amount} {tokenName}.";

                // Example: amount 2 on a token with 3 turns left gives "Name: +2 icon. (" plus the
                // turns text built with number 3, then ")".
                if (isLimitedTurns)
                {
                    // (2 turns)
                    EffectsAPI.SetLocalizedStringVariable(battleConfig.turnsLog, "number", numberOfTurns.ToString());

                    tokenDescription += " (" + battleConfig.turnsLog.GetLocalizedString() + ")";
                }
                return tokenDescription;
            }
        }

        /// <summary>
        /// Entries merge only when they show the same token data on the same creature with
        /// identical duration. So a 2-turn gain and a 3-turn gain of the same token stay as
        /// separate lines.
        /// </summary>
        public bool CanBeCombinedWith(ObtainTokenTurnAction other)
        {
            return other.addedToken.TokenData == this.addedToken.TokenData
                    && other.target == this.target
                    && other.isLimitedTurns == this.isLimitedTurns
                    && other.numberOfTurns == this.numberOfTurns;
        }

        /// <summary>
        /// Only the amount is summed. The other action's tokenContext and token instance are
        /// discarded.
        /// </summary>
        public void CombineWith(ObtainTokenTurnAction other)
        {
            this.amount += other.amount;
        }

    }

    public class OnEndTurnTurnAction : AbstractTurnAction
    {
        public OnEndTurnTurnAction()
        {
        }

        public override string Description
        {
            get
            {
                // A fixed string, not built from a localized config entry like the other actions.
                return $"End of turn";
            }
        }
    }

    public class EnterBattleTurnAction : AbstractTurnAction
    {
        CreatureInstance creature;
        public EnterBattleTurnAction(CreatureInstance creature)
        {
            this.creature = creature;
        }

        public override string Description
        {
            get
            {
                EffectsAPI.SetLocalizedStringVariable(battleConfig.enterBattleLog, "creature", creature.CreatureName);
                var text = battleConfig.enterBattleLog.GetLocalizedString();

                return "<sprite name=log_enter> " + text;
            }
        }
    }

    public class LeaveBattleTurnAction : AbstractTurnAction
    {
        CreatureInstance creature;
        public LeaveBattleTurnAction(CreatureInstance creature)
        {
            this.creature = creature;
        }

        public override string Description
        {
            get
            {
                EffectsAPI.SetLocalizedStringVariable(battleConfig.leaveBattleLog, "creature", creature.CreatureName);
                var text = battleConfig.leaveBattleLog.GetLocalizedString();

                return "<sprite name=log_retreat> " + text;
            }
        }
    }

    public class UseItemTurnAction : AbstractTurnAction
    {
        ItemInstance itemUsed;
        public ItemInstance ItemUsed { get => itemUsed; }
        CreatureInstance target;
        public UseItemTurnAction(ItemInstance itemUsed, CreatureInstance target)
        {
            this.itemUsed = itemUsed;
            this.target = target;
        }

        public override string Description
        {
            get
            {
                // A null target selects the log variant without a creature name, for items not
                // used on a creature.
                if (target == null)
                {
                    EffectsAPI.SetLocalizedStringVariable(battleConfig.useItemLog, "item", itemUsed.ItemName);
                    var text = battleConfig.useItemLog.GetLocalizedString();

                    return "<sprite name=log_item> " + text;
                }
                else
                {
                    EffectsAPI.SetLocalizedStringVariable(battleConfig.useItemOnCreatureLog, "item", itemUsed.ItemName);
                    EffectsAPI.SetLocalizedStringVariable(battleConfig.useItemOnCreatureLog, "creature", target.CreatureName);
                    var text = battleConfig.useItemOnCreatureLog.GetLocalizedString();

                    return "<sprite name=log_item> " + text;
                }
            }
        }
    }

    public class TamedCreatureTurnAction : AbstractTurnAction
    {
        CreatureInstance tamedCreature;
        private float tamingChance;
        private bool success;

        public TamedCreatureTurnAction(CreatureInstance tamedCreature, float tamingChance, bool success)
        {
            this.tamedCreature = tamedCreature;
            this.tamingChance = tamingChance;
            this.success = success;
        }

        /// <summary>
        /// Converts the 0–1 chance to a percentage with one decimal. Example: 0.12345 becomes
        /// 12.345, then 123.45, rounds to 123, and is shown as "12.3%".
        /// </summary>
        private string GetTamingPercentage()
        {
            float tamingPercentage = tamingChance * 100;
            tamingPercentage = Mathf.Round(tamingPercentage * 10f) / 10f;
            return $"{tamingPercentage}%";
        }

        public override string Description
        {
            get
            {
                if (success)
                {
                    EffectsAPI.SetLocalizedStringVariable(battleConfig.successfulTameLog, "creature", tamedCreature.CreatureName);
                    EffectsAPI.SetLocalizedStringVariable(battleConfig.successfulTameLog, "percentage", GetTamingPercentage());
                    var text = battleConfig.successfulTameLog.GetLocalizedString();
                    return "<sprite name=log_success> <color=#006400>" + text + "</color>";
                }
                else
                {
                    EffectsAPI.SetLocalizedStringVariable(battleConfig.failedTameLog, "creature", tamedCreature.CreatureName);
                    EffectsAPI.SetLocalizedStringVariable(battleConfig.failedTameLog, "percentage", GetTamingPercentage());
                    var text = battleConfig.failedTameLog.GetLocalizedString();
                    return "<sprite name=log_failure> <color=#8B0000>" + text + "</color>";
                }
            }
        }
    }

    public class PrepareLaneTurnAction : AbstractTurnAction
    {
        int laneIndex;
        /// <summary>
        /// Stores the text built at construction, so Description shows the lane as it was when
        /// prepared, not as it is later.
        /// </summary>
        string generatedOutput = "";

        public PrepareLaneTurnAction(int laneIndex, CreatureInstance player1Creature, CreatureInstance player2Creature)
        {
            this.laneIndex = laneIndex;
            // Reads health, speed and tokens now, so later damage or token changes do not rewrite
            // this entry.
            this.generatedOutput = GetFinalOutput(player1Creature, player2Creature);
        }

        public override string Description
        {
            get
            {
                return generatedOutput;
            }
        }

        private string GetFinalOutput(CreatureInstance player1Creature, CreatureInstance player2Creature)
        {
            string finalOutput = "";

            // Example: with both creatures the text is "P2desc vs. P1desc". With only one creature
            // present, it is that creature's description alone, with no " vs. ".
            if (player2Creature != null) // Should appear first
            {
                finalOutput += GetCreatureDescription(player2Creature);
                finalOutput += (player1Creature != null) ? " vs. " : "";
            }

            if (player1Creature != null)
            {
                finalOutput += GetCreatureDescription(player1Creature);
            }

            return finalOutput;
        }

        private string GetCreatureDescription(CreatureInstance creature)
        {
            if (creature == null) { return ""; }

            var speedText = battleConfig.speedLog.GetLocalizedString();

            // Example: "Name (30/50 <sprite name=hp>, 7 speedText, 3 icon)", where the token part
            // is empty when the creature has no visible tokens.
            return $"{creature.CreatureName} ({creature.CurrentHealth}/{creature.MaxHealth} <sprite name=hp>, {creature.Speed} {speedText}{GetCommaSeparatedTokens(creature)})";
        }

        private string GetCommaSeparatedTokens(CreatureInstance creature)
        {
            // Hidden tokens are skipped, and instances sharing TokenData are summed. Two instances
            // of one token with amounts 2 and 1 give "3 icon", in the order each TokenData first
            // appears.
            string res = string.Join(", ", creature.TokenInstances
                    .Where(x => !x.IsInvisible)
                    .GroupBy(token => token.TokenData)
                    .Select(group => new
                    {
                        TokenData = group.Key,
                        TotalAmount = group.Sum(token => token.Amount)
                    })
                    .Select(groupedToken => $"{groupedToken.TotalAmount} {groupedToken.TokenData.TokenStringIcon.GetLocalizedString()}"));
            // Adds the leading separator only when there is at least one token, so the text after
            // the speed is not left with a dangling comma.
            if (res != "")
            {
                res = ", " + res;
            }
            return res;
        }
    }
}
