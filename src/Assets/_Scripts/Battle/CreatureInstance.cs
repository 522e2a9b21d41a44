/*
 * Models one creature as a card: it holds its base data, its current health and the lists of
 * talents, attacks, tokens and mutations that belong to it. Speed, attacks, talents and tokens are
 * not stored as final values. They are worked out again on each read, starting from the creature's
 * own lists and then passing through the board's modifiers and its mutation modifiers. Reading
 * AttackInstances or TalentInstances also refreshes the cached lists that GetTriggers reads. The
 * nested snapshot class captures and restores the mutable state. Clone and OnAfterDeserialize
 * re-link each talent and attack to its owning creature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

[Serializable]
public class CreatureInstance : CardInstance, ISerializationCallbackReceiver
{
    /// <summary>
    /// Scales the data's taming factor in GetTamingFactor; for example, 0.4 × 1.5 gives 0.6.
    /// </summary>
    [SerializeField]
    float tamingFactorMultiplier = 1;
    [SerializeField]
    List<TalentInstance> talentInstances = new List<TalentInstance>();

    [SerializeField]
    List<AttackInstance> attackInstances = new List<AttackInstance>();

    [SerializeField]
    List<TokenInstance> tokenInstances = new List<TokenInstance>();

    /// <summary>
    /// Mutations may carry generated attacks or talents, and they may act as speed, health, attack
    /// or talent modifiers, which GetMutationModifiers picks out by type.
    /// </summary>
    [SerializeField]
    private List<AbstractMutation> mutations = new List<AbstractMutation>();

    [SerializeField]
    CreatureScriptableObject _creatureData;

    [SerializeField]
    string uniqueId;

    [SerializeField]
    int currentHealth;

    /// <summary>
    /// Null outside battle; every board-modifier lookup in this class is skipped while it is null.
    /// </summary>
    [NonSerialized]
    PlayerState currentPlayerState;

    /// <summary>
    /// Filled by GetAttacks and OnAfterDeserialize and read by GetTriggers, so it only reflects the
    /// last computation.
    /// </summary>
    [NonSerialized]
    List<AttackInstance> cachedAttackInstances = new List<AttackInstance>();

    [NonSerialized]
    List<TalentInstance> cachedTalentInstances = new List<TalentInstance>();

    [SerializeField]
    string nickname = "";

    [SerializeField]
    string randomnessSeed;

    [SerializeField]
    AbstractAIController aiController;

    /// <summary>
    /// Created lazily from randomnessSeed, so the seed has to be set before the first random draw.
    /// </summary>
    private SeededNumberGenerator _seededNumberGenerator;

    // The board's token modifiers are found on the creatures' own tokens, not on tokens already modified
    private static bool isModifyingTokens;

    [SerializeField]
    bool isTemporary = false;

    public CreatureScriptableObject CreatureData => _creatureData;

    public string CreatureName =>
        HasNickname ? Nickname : _creatureData.CreatureName;

    public string Nickname
    {
        get => nickname;
        set => nickname = value;
    }

    public bool HasNickname => string.IsNullOrEmpty(Nickname) == false;

    public OffsetedIllustration CreatureIllustration => _creatureData.CreatureIllustration;

    public OffsetedIllustration BackgroundIllustration => _creatureData.BackgroundIllustration;

    public ImageOffset FullScreenIllustrationOffset => _creatureData.FullScreenIllustrationOffset;

    public Sprite CreatureFullscreenIllustration
    {
        get
        {
            if (_creatureData.FullScreenIllustrationOverride != null)
                return _creatureData.FullScreenIllustrationOverride;

            return CreatureIllustration.illustration;
        }
    }

    public Color CardColor => _creatureData.CardColor;

    public int DangerLevel => _creatureData.DangerLevel;

    public Alimentation.Type LikedFood => _creatureData.LikedFood;

    public Alimentation.Type NeutralFood => _creatureData.NeutralFood;

    public float TamingFactor => GetTamingFactor();

    /// <summary>
    /// The comparison with true folds null into true: a creature with no player state counts as
    /// player 2, and the result is false only when the battle state reports its owner as player 1.
    /// </summary>
    public bool IsPlayer2Creature => CurrentPlayerState?.BattleState.IsStatePlayer1(CurrentPlayerState) != true;

    public PlayerState CurrentPlayerState
    {
        get => currentPlayerState;
        set => this.currentPlayerState = value;
    }

    public int BaseMaxHealth => _creatureData.MaxHealth;
    public int MaxHealth => GetMaxHealth();

    /// <summary>
    /// Applies mutation modifiers only and leaves out board modifiers; compare with Speed.
    /// </summary>
    public int BaseSpeed
    {
        get
        {
            int speed = _creatureData.Speed;
            foreach (ISpeedModifier modifier in GetMutationModifiers<ISpeedModifier>())
            {
                modifier.ModifySpeed(this, ref speed);
            }

            if (speed < 0)
                speed = 0;

            return speed;
        }
    }
    public int Speed => GetSpeed();

    public int CurrentHealth
    {
        get => currentHealth;
        // Clamps to the computed MaxHealth; with MaxHealth 20, writing 25 stores 20 and writing -3
        // stores 0. Direct field writes in the constructor and in Restore skip this clamp.
        set => currentHealth = Mathf.Clamp(value, 0, MaxHealth);
    }

    public bool HasTalentMutations => Mutations.Exists(mutation => mutation is TalentMutation);
    public bool HasAttackMutations => Mutations.Exists(mutation => mutation is AttackMutation);

    /// <summary>
    /// Adds up the boosts rather than counting mutations, so a +2 and a -2 speed mutation cancel
    /// out and this returns false.
    /// </summary>
    public bool HasSpeedMutations =>
        Mutations.Where(x => x is SpeedMutation).Sum(x => ((SpeedMutation)x).speedBoost) !=
        0;

    public bool HasMaxHealthMutations =>
        Mutations.Where(x => x is MaxHealthMutation).Sum(x => ((MaxHealthMutation)x).healthBoost) !=
        0;

    public bool HasAnyMutation => Mutations.Count > 0;

    public List<TalentInstance> TalentInstances => GetTalents();

    public List<AttackInstance> AttackInstances => GetAttacks();

    public List<AttackInstance> CachedAttackInstances => cachedAttackInstances;

    public List<TalentInstance> CachedTalentInstances => cachedTalentInstances;

    public List<TokenInstance> TokenInstances => GetTokens();

    public List<AbstractMutation> Mutations => mutations;

    public AbstractAIController AIController => aiController;

    public override string CardName => CreatureName;

    public bool IsTemporary
    {
        get => isTemporary;
        set => isTemporary = value;
    }

    public float TamingFactorMultiplier
    {
        get => tamingFactorMultiplier;
        set => tamingFactorMultiplier = value;
    }

    public string UniqueId => uniqueId;

    /// <summary>
    /// Lazily builds the generator on first use, so every seeded draw for this creature shares one
    /// sequence.
    /// </summary>
    SeededNumberGenerator SeededNumberGenerator
    {
        get
        {
            if (_seededNumberGenerator == null)
                _seededNumberGenerator = new SeededNumberGenerator(randomnessSeed);

            return _seededNumberGenerator;
        }
    }

    /// <summary>
    /// Captures a creature's health, nickname, temporary flag, list membership and AI controller,
    /// plus a per-item snapshot of each token, talent, attack and mutation-generated ability, so
    /// Restore can roll the same instance back.
    /// </summary>
    public class CreatureInstanceSnapshot
    {
        [SerializeField]
        List<TalentInstance> talentInstances = new List<TalentInstance>();

        [SerializeField]
        List<AttackInstance> attackInstances = new List<AttackInstance>();

        [SerializeField]
        List<TokenInstance> tokenInstances = new List<TokenInstance>();

        [SerializeField]
        private List<AbstractMutation> mutations = new List<AbstractMutation>();

        [SerializeField]
        int currentHealth;

        [SerializeField]
        string nickname = "";

        /// <summary>
        /// Keyed by the item instances themselves, so Restore must find those same objects in the
        /// restored lists.
        /// </summary>
        Dictionary<TokenInstance, TokenInstance.TokenInstanceSnapshot> tokenSnapshots =
            new Dictionary<TokenInstance, TokenInstance.TokenInstanceSnapshot>();

        Dictionary<TalentInstance, TalentInstance.TalentInstanceSnapshot> talentSnapshots =
            new Dictionary<TalentInstance, TalentInstance.TalentInstanceSnapshot>();

        Dictionary<AttackInstance, AttackInstance.AttackInstanceSnapshot> attackSnapshots =
            new Dictionary<AttackInstance, AttackInstance.AttackInstanceSnapshot>();

        Dictionary<AttackInstance, AttackInstance.AttackInstanceSnapshot>
            attackMutationSnapshots =
                new Dictionary<AttackInstance, AttackInstance.AttackInstanceSnapshot>();

        Dictionary<TalentInstance, TalentInstance.TalentInstanceSnapshot>
            talentMutationSnapshots =
                new Dictionary<TalentInstance, TalentInstance.TalentInstanceSnapshot>();

        [SerializeField]
        private bool isTemporary = false;

        [SerializeField]
        private readonly byte[] serializedAIController;

        private AbstractAIController.AIControllerSnapshot aiControllerSnapshot;

        public int CurrentHealth => currentHealth;

        /// <summary>
        /// The lists are copied shallowly, so later additions or removals on the creature don't
        /// change the snapshot, while each item's internal state is captured separately by the
        /// Build methods.
        /// </summary>
        public CreatureInstanceSnapshot(CreatureInstance creatureInstance)
        {
            currentHealth = creatureInstance.currentHealth;

            talentInstances = new List<TalentInstance>(creatureInstance.talentInstances);
            attackInstances = new List<AttackInstance>(creatureInstance.attackInstances);
            tokenInstances = new List<TokenInstance>(creatureInstance.tokenInstances);
            mutations = new List<AbstractMutation>(creatureInstance.mutations);
            nickname = creatureInstance.nickname;
            isTemporary = creatureInstance.IsTemporary;

            // The AI controller is stored as binary bytes and also captured as its own controller
            // snapshot; Restore needs both.
            serializedAIController =
                SerializationUtility.SerializeValue(creatureInstance.AIController,
                    DataFormat.Binary);

            aiControllerSnapshot = new AbstractAIController.AIControllerSnapshot(creatureInstance.AIController);

            BuildTokenSnapshots();
            BuildTalentSnapshots();
            BuildAttackSnapshots();
            BuildMutationSnapshots();
        }

        /// <summary>
        /// First puts the captured lists back into the creature, then restores each item's state.
        /// The per-item lookups only succeed because these lists hold the same instances that were
        /// recorded.
        /// </summary>
        public void Restore(CreatureInstance creatureInstance)
        {
            creatureInstance.currentHealth = currentHealth;

            creatureInstance.talentInstances = new List<TalentInstance>(talentInstances);
            creatureInstance.attackInstances = new List<AttackInstance>(attackInstances);
            creatureInstance.tokenInstances = new List<TokenInstance>(tokenInstances);
            creatureInstance.mutations = new List<AbstractMutation>(mutations);
            creatureInstance.nickname = nickname;
            creatureInstance.IsTemporary = isTemporary;
            // Restore builds a fresh controller from the bytes, binds it to the creature, and only
            // then applies the captured controller state on top.
            creatureInstance.aiController =
                SerializationUtility.DeserializeValue<AbstractAIController>(
                    serializedAIController, DataFormat.Binary);

            creatureInstance.aiController.Initialize(creatureInstance);
            aiControllerSnapshot.Restore(creatureInstance.AIController);

            RestoreTokens();
            RestoreTalents();
            RestoreAttacks();
            RestoreMutations();
        }

        void BuildTokenSnapshots()
        {
            foreach (TokenInstance tokenInstance in tokenInstances)
            {
                tokenSnapshots.Add(tokenInstance,
                    new TokenInstance.TokenInstanceSnapshot(tokenInstance));
            }
        }

        void BuildTalentSnapshots()
        {
            foreach (TalentInstance talentInstance in talentInstances)
            {
                talentSnapshots.Add(talentInstance,
                    new TalentInstance.TalentInstanceSnapshot(talentInstance));
            }
        }

        void BuildAttackSnapshots()
        {
            foreach (AttackInstance attackInstance in attackInstances)
            {
                attackSnapshots.Add(attackInstance,
                    new AttackInstance.AttackInstanceSnapshot(attackInstance));
            }
        }

        /// <summary>
        /// Abilities generated by mutations are not in the talent or attack lists, so they are
        /// captured here, keyed by the generated attack or talent. Other mutation kinds get no
        /// per-item snapshot.
        /// </summary>
        void BuildMutationSnapshots()
        {
            foreach (AbstractMutation mutation in mutations)
            {
                if (mutation is AttackMutation attackMutation)
                {
                    if (attackMutation == null || attackMutation.GeneratedAttack == null)
                        Debug.Log($"mutation attack instance null for {attackMutation._additionalAttack}");
                    attackMutationSnapshots.Add(attackMutation.GeneratedAttack,
                        new AttackInstance.AttackInstanceSnapshot(attackMutation.GeneratedAttack));
                }
                else if (mutation is TalentMutation talentMutation)
                {
                    talentMutationSnapshots.Add(talentMutation.GeneratedTalent,
                        new TalentInstance.TalentInstanceSnapshot(talentMutation.GeneratedTalent));
                }
            }
        }

        void RestoreTokens()
        {
            foreach (TokenInstance tokenInstance in tokenInstances)
            {
                // Indexing throws KeyNotFoundException for a token that was not captured; because
                // the list was just restored from this snapshot, every key is present.
                tokenSnapshots[tokenInstance].Restore(tokenInstance);
            }
        }

        void RestoreTalents()
        {
            foreach (TalentInstance talentInstance in talentInstances)
            {
                talentSnapshots[talentInstance].Restore(talentInstance);
            }
        }

        void RestoreAttacks()
        {
            foreach (AttackInstance attackInstance in attackInstances)
            {
                attackSnapshots[attackInstance].Restore(attackInstance);
            }
        }

        void RestoreMutations()
        {
            foreach (AbstractMutation mutation in mutations)
            {
                if (mutation is AttackMutation attackMutation)
                {
                    attackMutationSnapshots[attackMutation.GeneratedAttack].Restore(
                        attackMutation.GeneratedAttack);
                }
                else if (mutation is TalentMutation talentMutation)
                {
                    talentMutationSnapshots[talentMutation.GeneratedTalent].Restore(
                        talentMutation.GeneratedTalent);
                }
            }
        }
    }

    /// <summary>
    /// The seed is assigned before InitializeTalent makes the first random draw. Talents are rolled
    /// before attacks because the attack count and the excluded attacks depend on the talent.
    /// </summary>
    public CreatureInstance(CreatureScriptableObject creatureData, string randomnessSeed = null)
    {
        _creatureData = creatureData;
        // No mutations exist yet, so this is the data's base maximum health.
        currentHealth = MaxHealth;
        // Cloned so each creature has its own controller and does not share the one on the
        // scriptable object.
        aiController = creatureData.aiController.Clone();
        aiController.Initialize(this);
        this.randomnessSeed = randomnessSeed;
        uniqueId = System.Guid.NewGuid().ToString();
        InitializeTalent();
        InitializeAttacks();
    }

    private void InitializeTalent()
    {
        // Works on a copy of the data's weighted talent list, so scaling the weights changes only
        // this roll.
        List<ItemProbability<TalentScriptableObject>> itemProbabilities = new List<ItemProbability<TalentScriptableObject>>(_creatureData.Talents);
        
        for (int i = 0; i < itemProbabilities.Count; i++)
        {
            ItemProbability<TalentScriptableObject> itemProbability = itemProbabilities[i];
            // A null item stands for "no talent". Its weight is multiplied by the difficulty's
            // multiplier, so a weight of 2 with a multiplier of 0.5 becomes 1. If reading the
            // difficulty throws, the error is logged and the unscaled weight is kept.
            if (itemProbability.item == null)
            {
                try
                {
                    itemProbability.probability *= DifficultyConfig.CurrentDifficulty
                        .noneTalentChanceMultiplier;
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }

                itemProbabilities[i] = itemProbability;
            }
        }
        
        // A weighted pick from the seeded generator; if the picked entry is the null item, the
        // creature ends up with no talent.
        TalentScriptableObject talentData = itemProbabilities.GetRandomWeightedElementWithSeed(
            SeededNumberGenerator, x => x.probability).item;
        
        if (talentData != null)
            talentInstances.Add(new TalentInstance(talentData, this));
    }

    private void InitializeAttacks()
    {
        Vector2Int numberOfAttacks = _creatureData.NumberOfAttacks;
        // Reads TalentInstances, which still equals the raw list because there are no mutations
        // yet.
        if (_creatureData.HasDifferentNumberOfAttacksWhenHasTalent && TalentInstances.Count > 0)
            numberOfAttacks = _creatureData.NumberOfAttacksWhenHasTalent;

        // The upper argument is y + 1; for a range of (1, 3) the call receives 1 and 4.
        int numberOfAttacksToKeep = SeededNumberGenerator.GetRandomInt(numberOfAttacks.x, numberOfAttacks.y + 1);

        List<AttackScriptableObject> keptAttack = new List<AttackScriptableObject>();

        for (int i = 0; i < numberOfAttacksToKeep; i++)
        {
            List<AttackScriptableObject> excludedAttack = new List<AttackScriptableObject>(keptAttack);
            
            excludedAttack.AddRange(keptAttack);
            // Each pass rules out attacks already kept and those the data excludes given the
            // talent and the kept attacks.
            excludedAttack.AddRange(_creatureData.GetExcludedAttacksBasedOnSelectedItems(
                talentInstances.Select(x => x.TalentData), keptAttack));
            
            AttackScriptableObject attackData = _creatureData.Attacks.GetRandomElementByProbability(excludedAttack, SeededNumberGenerator);

            // A null pick adds nothing, so the creature can end up with fewer attacks than the
            // number drawn.
            if (attackData != null)
            {
                attackInstances.Add(new AttackInstance(attackData, this));
                keptAttack.Add(attackData);
            }
        }
    }

    /// <summary>
    /// Gathers effects of type T in a fixed order: usable talents (or all talents when
    /// allowDisabledTalents is set), then every token, then the cached attacks. Attacks come from
    /// the cache rather than AttackInstances, because GetAttacks calls this method and reading
    /// AttackInstances here would recurse back into GetAttacks.
    /// </summary>
    public List<T> GetTriggers<T>(bool includeTokens = true, bool includeTalents = true,
        bool allowDisabledTalents = false) where T : class
    {
        List<T> triggers = new List<T>();
        if (includeTalents)
        {
            foreach (TalentInstance talentInstance in TalentInstances)
            {
                if (talentInstance.CanUseTalent || allowDisabledTalents)
                {
                    if (talentInstance.TalentEffect is T triggerTalent)
                        triggers.Add(triggerTalent);
                }
            }
        }

        if (includeTokens)
        {
            foreach (TokenInstance tokenInstance in TokenInstances)
            {
                if (tokenInstance.TokenEffect is T triggerToken)
                    triggers.Add(triggerToken);
            }
        }

        foreach (AttackInstance attackInstance in CachedAttackInstances)
        {
            if (attackInstance.AttackEffect is T triggerAttack)
                triggers.Add(triggerAttack);
        }

        return triggers;
    }

    public List<T> GetMutationModifiers<T>() where T : class
    {
        List<T> triggers = new List<T>();
        foreach (AbstractMutation mutation in mutations)
        {
            if (mutation is T triggerToken)
                triggers.Add(triggerToken);
        }

        return triggers;
    }


    /// <summary>
    /// A non-stackable token is dropped when a non-situational token with the same data and the
    /// same turn timing already exists. A stackable one is merged into a matching token's amount
    /// unless DontGroupTokensTogether is set. In every other case it is appended, and it is
    /// reported in TokensAdded whenever it is appended or merged.
    /// </summary>
    public void AddTokenInstance(TokenContext tokenContext)
    {
        TokenInstance tokenToAdd = tokenContext.tokenInstance;
        if (tokenToAdd.IsStackable == false)
        {
            bool hasToken = tokenInstances.Exists(token => HasTokenkWhenTryingToAdd(token));
            if (hasToken)
                return;
        }
        else
        {
            // Stackable tokens are matched on InitialTokenData, while the non-stackable check
            // compares the current TokenData.
            TokenInstance existingToken = tokenInstances.Find(token =>
                token.InitialTokenData == tokenToAdd.InitialTokenData &&
                HasTheSameNumberOfTurns(tokenToAdd, token) &&
                token.IsSituational == false);

            if (existingToken != null && tokenToAdd.DontGroupTokensTogether == false)
            {
                // Only the existing amount is compared with the cap: with a cap of 10, an existing
                // 9 plus an incoming 3 becomes 12, while an existing 10 rejects the token without
                // reporting it.
                if (existingToken.Amount >= TokenScriptableObject.MaxStack)
                    return;
                
                existingToken.Settings.Amount += tokenToAdd.Settings.Amount;
                // The incoming token is reported as added even though only its amount joined the
                // existing instance.
                tokenContext.tokenResult.TokensAdded.Add(tokenToAdd);
                return;
            }
        }

        tokenInstances.Add(tokenToAdd);
        tokenContext.tokenResult.TokensAdded.Add(tokenToAdd);

        bool HasTokenkWhenTryingToAdd(TokenInstance otherToken)
        {
            if (otherToken.TokenData != tokenToAdd.TokenData)
                return false;

            if (otherToken.IsSituational)
                return false;

            if (HasTheSameNumberOfTurns(tokenToAdd, otherToken))
                return true;

            return false;
        }
    }

    /// <summary>
    /// Two infinite tokens always match. Otherwise, turns left, the turn the token was added and
    /// the first-turn countdown flag must all be equal.
    /// </summary>
    private bool HasTheSameNumberOfTurns(TokenInstance originalToken, TokenInstance tokenToCheck)
    {
        if (tokenToCheck.HasInfiniteDuration && originalToken.HasInfiniteDuration)
            return true;

        if (tokenToCheck.NumberOfTurnsLeft == originalToken.NumberOfTurnsLeft &&
            tokenToCheck.TurnWhenTokenWasAdded == originalToken.TurnWhenTokenWasAdded &&
            tokenToCheck.DontCountDownFirstTurn == originalToken.DontCountDownFirstTurn)
            return true;

        return false;
    }

    /// <summary>
    /// Merges stackable, non-situational tokens that share data and timing into the first one met.
    /// For example, amounts 2, 1 and 3 leave a single token with 6.
    /// </summary>
    public void RefreshTokensGrouping()
    {
        // Iterates over a copy because merging removes entries from the list.
        foreach (TokenInstance token in tokenInstances.ToList())
        {
            // Skips tokens already merged into an earlier one.
            if (tokenInstances.Contains(token))
            {
                List<TokenInstance> tokensFound = tokenInstances.FindAll(x =>
                    x.TokenData == token.TokenData &&
                    HasTheSameNumberOfTurns(token, x) && !x.IsSituational && x.IsStackable);

                if (tokensFound.Any())
                {
                    token.Settings.Amount = tokensFound.Sum(x => x.Settings.Amount);

                    foreach (TokenInstance foundToken in tokensFound)
                    {
                        if (foundToken == token)
                            continue;

                        tokenInstances.Remove(foundToken);
                    }
                }
            }
        }
    }

    public void ForceAddTokenInstance(TokenInstance tokenInstance)
    {
        tokenInstances.Add(tokenInstance);
    }

    public void ForceRemoveTokenInstance(TokenInstance tokenInstance)
    {
        tokenInstances.Remove(tokenInstance);
    }

    public void RemoveTokenInstance(TokenContext tokenContext, TokenInstance tokenInstance)
    {
        tokenInstances.Remove(tokenInstance);
        tokenContext.tokenResult.TokensRemoved.Add(tokenInstance);
    }

    /// <summary>
    /// Iterates over a copy because RemoveTokenInstance edits the list; tokens are matched on their
    /// current TokenData.
    /// </summary>
    public void RemoveTokenScriptableObject(TokenContext tokenContext)
    {
        TokenScriptableObject tokenScriptableObject = tokenContext.tokenScriptableObject;
        
        foreach (TokenInstance tokenInstance in tokenInstances.ToList())
        {
            if (tokenInstance.TokenData == tokenScriptableObject)
            {
                RemoveTokenInstance(tokenContext, tokenInstance);
            }
        }
    }

    public void ClearTokens()
    {
        tokenInstances.Clear();
    }

    public void ClearTokensThatDontStayAfterBattle()
    {
        tokenInstances.RemoveAll(x => x.StayAfterBattleEnd == false);
    }

    public void ClearTokensThatDontStayAfterRetreat()
    {
        tokenInstances.RemoveAll(x => x.StayAfterRetreat == false);
    }

    /// <summary>
    /// Reads AttackInstances, so attacks granted by board or mutation modifiers are reset too and
    /// the attack cache is refreshed.
    /// </summary>
    public void ResetLimitedUseMoves()
    {
        foreach (AttackInstance attackInstance in AttackInstances)
        {
            attackInstance.CurrentNumberOfUses = attackInstance.MaxNumberOfUses;
        }
    }

    /// <summary>
    /// Looks for the attack first among mutation-generated attacks, then in the creature's own
    /// list, and only if neither had it, in give-move tokens. Only the first matching token is
    /// changed, and the token is dropped once it has no attacks left to grant.
    /// </summary>
    public void RemoveAttack(AttackInstance attackToRemove)
    {
        bool removed = false;
        if (mutations.RemoveAll(mutation =>
            {
                AttackMutation attackMutation = mutation as AttackMutation;
                return attackMutation != null && attackMutation.GeneratedAttack == attackToRemove;
            }) > 0)
        {
            removed = true;
        }

        if (attackInstances.Remove(attackToRemove))
        {
            removed = true;
        }

        if (!removed)
        {
            foreach (TokenInstance tokenInstance in tokenInstances.ToList())
            {
                GiveMoveTokenEffect giveMoveTokenEffect = tokenInstance.TokenEffect as GiveMoveTokenEffect;
                if (giveMoveTokenEffect != null && giveMoveTokenEffect.AttackInstancesToAdd.Contains(attackToRemove))
                {
                    giveMoveTokenEffect.RemoveAttackToAdd(attackToRemove);
                    removed = true;
                    if (giveMoveTokenEffect.AttackInstancesToAdd.Count == 0)
                    {
                        ForceRemoveTokenInstance(tokenInstance);
                    }
                    break;
                }
            }
        }

        // Board triggers and the manager event fire only while the creature is in a battle, but
        // the lose-effect callback below fires whenever something was removed.
        if (CurrentPlayerState != null && removed)
        {
            foreach (IRemoveMoveTrigger removeMoveTrigger in
                CurrentPlayerState.BattleState.BattleManager.GetAllTriggersInBoard<IRemoveMoveTrigger>(true, true))
            {
                removeMoveTrigger.OnMoveRemovedFromCreature(this, attackToRemove);
            }

            CurrentPlayerState.BattleState.BattleManager.OnMoveRemovedFromCreature?.Invoke(this, attackToRemove);
        }

        if (removed)
        {
            (attackToRemove.AttackEffect as ILoseEffectTrigger)?.OnLoseThisAbility();
        }
    }

    /// <summary>
    /// Unlike RemoveAttack, this sends no board notification and does not look in tokens.
    /// </summary>
    public void RemoveTalent(TalentInstance talentToRemove)
    {
        bool removed = mutations.RemoveAll(mutation =>
            {
                TalentMutation talentMutation = mutation as TalentMutation;
                return talentMutation != null && talentMutation.GeneratedTalent == talentToRemove;
            }) > 0;

        if (talentInstances.Remove(talentToRemove))
        {
            removed = true;
        }

        if (removed)
        {
            (talentToRemove.TalentEffect as ILoseEffectTrigger)?.OnLoseThisAbility();
        }
    }

    public void AddNonMutationTalent(TalentInstance talentInstance)
    {
        talentInstances.Add(talentInstance);
    }

    public void AddNonMutationMove(AttackInstance moveInstance)
    {
        attackInstances.Add(moveInstance);
    }

    /// <summary>
    /// Applies board modifiers first, then mutation modifiers, and clamps only at the end. For
    /// example, speed 3 with a board -5 and a mutation +1 gives -1, which becomes 0. If a board
    /// trigger throws, the error is logged and changes already made are kept.
    /// </summary>
    private int GetSpeed()
    {
        int baseSpeed = _creatureData.Speed;

        if (CurrentPlayerState != null)
        {
            try
            {
                foreach (ISpeedModifier speedModifier in CurrentPlayerState.BattleState.BattleManager
                    .GetAllTriggersInBoard<ISpeedModifier>(true, true))
                {
                    speedModifier.ModifySpeed(this, ref baseSpeed);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        foreach (ISpeedModifier speedModifier in GetMutationModifiers<ISpeedModifier>())
        {
            speedModifier.ModifySpeed(this, ref baseSpeed);
        }

        if (baseSpeed < 0)
            baseSpeed = 0;

        return baseSpeed;
    }

    /// <summary>
    /// Unlike speed, this is not clamped and ignores board modifiers.
    /// </summary>
    private int GetMaxHealth()
    {
        int maxHealth = _creatureData.MaxHealth;

        foreach (IMaxHealthModifier mutation in GetMutationModifiers<IMaxHealthModifier>())
        {
            mutation.ModifyMaxHealth(this, ref maxHealth);
        }

        return maxHealth;
    }

    /// <summary>
    /// Starts from a copy of the creature's own attacks, lets board modifiers and then mutation
    /// modifiers edit that list, and stores the result as the cache that GetTriggers reads. Each
    /// read of AttackInstances repeats this work.
    /// </summary>
    private List<AttackInstance> GetAttacks()
    {
        List<AttackInstance> attackInstances = new List<AttackInstance>(this.attackInstances);

        if (CurrentPlayerState != null)
        {
            try
            {
                List<IAttackModifier> attackModifiers = CurrentPlayerState.BattleState.BattleManager
                    .GetAllTriggersInBoard<IAttackModifier>(true, true);

                // When the creature is not on the board, its own talents, tokens and cached
                // attacks are also applied as attack modifiers, with disabled talents left out.
                if (CurrentPlayerState.IsCreatureOnTheBoard(this) == false)
                {
                    attackModifiers.AddRange(
                        GetTriggers<IAttackModifier>(true, true, false));
                }

                foreach (IAttackModifier attackTalent in attackModifiers)
                {
                    attackTalent.ModifyAttacks(this, ref attackInstances);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        foreach (IAttackModifier attackModifier in GetMutationModifiers<IAttackModifier>())
        {
            attackModifier.ModifyAttacks(this, ref attackInstances);
        }

        cachedAttackInstances = attackInstances;
        return attackInstances;
    }

    private List<TalentInstance> GetTalents()
    {
        List<TalentInstance> talentInstances = new List<TalentInstance>(this.talentInstances);

        foreach (ITalentModifier attackModifier in GetMutationModifiers<ITalentModifier>())
        {
            attackModifier.ModifyTalent(this, ref talentInstances);
        }

        cachedTalentInstances = talentInstances;
        return talentInstances;
    }

    /// <summary>
    /// The list copy is shallow: SetTokenData resets the creature's real token objects to their
    /// initial data before board modifiers run, from highest Priority to lowest. Because the guard
    /// flag is static, any GetTokens call made while this runs returns an unmodified copy, and the
    /// flag is cleared in finally even if a modifier throws.
    /// </summary>
    private List<TokenInstance> GetTokens()
    {
        List<TokenInstance> tokenInstances = new List<TokenInstance>(this.tokenInstances);

        if (CurrentPlayerState != null && !isModifyingTokens)
        {
            isModifyingTokens = true;
            try
            {
                foreach (TokenInstance tokenInstance in tokenInstances)
                {
                    tokenInstance.SetTokenData(tokenInstance.InitialTokenData, false);
                }

                List<ITokenModifier> tokenModifiers = CurrentPlayerState.BattleState.BattleManager
                    .GetAllTriggersInBoard<ITokenModifier>(canUseDisabledTalents: true);
                tokenModifiers.Sort((x, y) => y.Priority.CompareTo(x.Priority));
                foreach (ITokenModifier battleTalentModifier in tokenModifiers)
                {
                    battleTalentModifier.ModifyTokens(this, ref tokenInstances);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            finally
            {
                isModifyingTokens = false;
            }
        }


        return tokenInstances;
    }

    private float GetTamingFactor()
    {
        return _creatureData.TamingFactor * tamingFactorMultiplier;
    }

    /// <summary>
    /// Counts mutations, then subtracts curses and the summed health and speed boosts, not the
    /// number of those mutations. For example, 14 mutations with 1 curse, a +2 health boost and a
    /// +1 speed boost give 14 − 1 − 2 − 1 = 10, which unlocks the achievement.
    /// </summary>
    public void RefreshAchievements()
    {
        int numberOfCurse =
            Mutations.Count(x => x is TalentMutation talentMutation && talentMutation.GeneratedTalent.IsCurse);
        int numberOfOfHealthBoost = Mutations.Where(x => x is MaxHealthMutation)
            .Sum(x => ((MaxHealthMutation)x).healthBoost);
        int numberOfOfSpeedBoost =
            Mutations.Where(x => x is SpeedMutation).Sum(x => ((SpeedMutation)x).speedBoost);

        if (Mutations.Count - numberOfCurse -
            numberOfOfHealthBoost - numberOfOfSpeedBoost >= 10
            && CreatureData != ConstantsManager.BattleConfig.amalgamate)
        {
            // Without a player state IsPlayer2Creature is true, so the null check is what lets
            // creatures outside battle qualify.
            if (IsPlayer2Creature == false || CurrentPlayerState == null)
                AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.GetALotOfMutations);
        }
    }

    void ISerializationCallbackReceiver.OnBeforeSerialize()
    {
    }

    /// <summary>
    /// Re-links each talent, attack, token and mutation to this creature, rebuilds both caches from
    /// the raw lists and binds the AI controller. Only mutations are null-checked here.
    /// </summary>
    void ISerializationCallbackReceiver.OnAfterDeserialize()
    {
        foreach (TalentInstance talentInstance in talentInstances)
        {
            talentInstance.RefreshTalentProperties(this, talentInstance.IsFromMutation);
        }

        foreach (AttackInstance attackInstance in attackInstances)
        {
            attackInstance.RefreshAttackProperties(this, attackInstance.IsFromMutation);
        }

        foreach (TokenInstance tokenInstance in tokenInstances)
        {
            tokenInstance.RefreshTokenProperties(this);
        }

        if (mutations != null)
        {
            foreach (AbstractMutation mutation in mutations)
            {
                mutation.RefreshMutationOwner(this);
            }
        }

        cachedAttackInstances = new List<AttackInstance>(attackInstances);
        cachedTalentInstances = new List<TalentInstance>(talentInstances);
        aiController?.Initialize(this);
    }

    /// <summary>
    /// Round-trips the creature through binary serialization, then clones each attack and talent
    /// again and re-links them to the copy. Tokens and mutations are not re-cloned here. A new
    /// unique id is assigned so the copy is never confused with the source.
    /// </summary>
    public CreatureInstance Clone()
    {
        CreatureInstance instance =
            SerializationUtility.DeserializeValue<CreatureInstance>(
                SerializationUtility.SerializeValue(this, DataFormat.Binary), DataFormat.Binary);

        for (int i = 0; i < instance.attackInstances.Count; i++)
        {
            instance.attackInstances[i] = instance.attackInstances[i].Clone();
            instance.attackInstances[i].RefreshAttackProperties(instance, instance.attackInstances[i].IsFromMutation);
        }

        for (int i = 0; i < instance.talentInstances.Count; i++)
        {
            instance.talentInstances[i] = instance.talentInstances[i].Clone();
            instance.talentInstances[i].RefreshTalentProperties(instance, instance.talentInstances[i].IsFromMutation);
        }
        
        instance.aiController?.Initialize(instance);
        
        instance.uniqueId = System.Guid.NewGuid().ToString();
        return instance;
    }
}
