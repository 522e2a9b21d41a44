/*
 * Gives game effects (talents, attacks, items and other sources) one object through which they act
 * on a battle or a run: drawing cards, showing dialogue and notifications, healing and damaging,
 * adding, removing, moving and generating tokens, managing items, retreating and evolving
 * creatures, and querying the board. Battle state is not stored. Each access to _BattleState,
 * _BattleManager or _PlayerState walks from the effect source's player state, so every call sees
 * the current battle, and most changes are handed to the BattleManager. Dialogue text follows one
 * path: ProcessSmartStringVariables fills the owner, talent or move variables into the
 * LocalizedString, an optional talent title is put in front, and the result is recorded in battle
 * history before it is shown. The only state kept between calls is the pair of dictionaries that
 * cache situational tokens per creature for this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DisplayScripts;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class EffectsAPI
{
    /// <summary>
    /// Set once by the constructor. Every effect this object performs is attributed to this source,
    /// and its runtime type (TalentInstance, AttackInstance or ItemInstance) selects titles, string
    /// variables and VFX direction.
    /// </summary>
    private IEffectSource _effectSource;

    /// <summary>
    /// Situational tokens created by GenerateSituationalToken, grouped by the creature that owns
    /// them, so repeated calls for the same creature and token data return the same instance
    /// instead of building a new one.
    /// </summary>
    private Dictionary<CreatureInstance, List<TokenInstance>> spawnedTokens = new();
    /// <summary>
    /// Maps each generated token's UniqueId to the token data it was created with. This lets a
    /// cached token still be found when its TokenData no longer equals the requested data.
    /// </summary>
    private Dictionary<string, TokenScriptableObject> spawnedTokensBasedOnId = new();


    /// <summary>
    /// Recomputed on every access. It yields null when the source or its player state is null,
    /// because of the ?. chain.
    /// </summary>
    private BattleState _BattleState =>
        _effectSource?.GetEffectPlayerState()?.BattleState;

    private BattleManager _BattleManager =>
        _BattleState?.BattleManager;

    private PlayerState _PlayerState =>
        _effectSource?.GetEffectPlayerState();


    public EffectsAPI(IEffectSource effectSource)
    {
        _effectSource = effectSource;
    }


    /// <summary>
    /// Draws only for player 1. When the source is an item, or a creature owned by player 1, the
    /// BattleManager draws the cards. Otherwise the returned list is empty and no cards are drawn.
    /// For item sources the short-circuit skips the creature check entirely.
    /// </summary>
    public async Task<List<CreatureInstance>> DrawCard(int numberOfCardsToDraw)
    {
        List<CreatureInstance> drawnCards = new();
        // if it's an item, or it's a player 1 creature
        if (_effectSource is ItemInstance || _BattleState.IsCreatureFromPlayer1(_effectSource.TryGetSourceCreature()))
        {
            drawnCards = await _BattleState.BattleManager.DrawCardsForPlayer(numberOfCardsToDraw);
        }

        return drawnCards;
    }

    /// <summary>
    /// Only talents get a title: the configured talent dialogue text, with smart-string variables
    /// filled in. Every other source gets "", so no prefix is added to its messages.
    /// </summary>
    private string GetNotificationTitle()
    {
        string title = "";

        if (_effectSource is TalentInstance)
        {
            var talentLocalizedTitle = ConstantsManager.BattleConfig.talentDialogueBoxText;
            ProcessSmartStringVariables(talentLocalizedTitle);
            title = talentLocalizedTitle.GetLocalizedString();
        }

        return title;
    }


    /// <summary>
    /// Variables are set on the message before the title is built. A non-empty title is joined with
    /// a colon and two spaces, so a title "T" and a message "M" become "T:  M". Without a title the
    /// message is returned unchanged.
    /// </summary>
    private string GetProcessedDialogueMessage(UnityEngine.Localization.LocalizedString localizedString)
    {
        ProcessSmartStringVariables(localizedString);
        var title = GetNotificationTitle();
        if (title != "")
        {
            title += ":  ";
        }

        return title + localizedString.GetLocalizedString();
    }

    /// <summary>
    /// Returns with only a warning when there is no dialogue box manager, so nothing reaches battle
    /// history either. Otherwise the order is: build the text, await the talent name animation for
    /// talent sources, register the text in battle history, then await the dialogue box. Any
    /// exception is logged and not rethrown, so the calling effect continues.
    /// </summary>
    public async Task ShowDialogueMessage(UnityEngine.Localization.LocalizedString localizedString)
    {
        if (DialogueBoxManager.Instance == null)
        {
            Debug.LogWarning("DialogueBoxManager is null, cannot show dialogue message.");
            return;
        }

        try
        {
            var messageToShow = GetProcessedDialogueMessage(localizedString);

            if (_effectSource is TalentInstance talentInstance)
            {
                await _BattleManager.boardDisplayManager.PlayTalentNameAnimation(talentInstance.Owner, talentInstance);
            }


            _BattleState.BattleHistory.RegisterDialogue(messageToShow, _effectSource);

            await DialogueBoxManager.Instance.ShowDialogueBoxWithText(messageToShow, true, null);
        }
        catch (Exception e)
        {
            Debug.LogError($"Error showing dialogue message: {e} {e.StackTrace}");
        }
    }

    /// <summary>
    /// Follows the same steps as ShowDialogueMessage, but passes a speaker name to the dialogue
    /// box.
    /// </summary>
    public async Task ShowDialogueMessageWithName(UnityEngine.Localization.LocalizedString messageToShowLocalizedString,
        string name)
    {
        if (DialogueBoxManager.Instance == null)
        {
            Debug.LogWarning("DialogueBoxManager is null, cannot show dialogue message.");
            return;
        }

        try
        {
            var messageToShow = GetProcessedDialogueMessage(messageToShowLocalizedString);

            if (_effectSource is TalentInstance talentInstance)
            {
                await _BattleManager.boardDisplayManager.PlayTalentNameAnimation(talentInstance.Owner, talentInstance);
            }

            _BattleState.BattleHistory.RegisterDialogue(messageToShow, _effectSource);

            await DialogueBoxManager.Instance.ShowDialogueBoxWithText(messageToShow, true, name);
        }
        catch (Exception e)
        {
            Debug.LogError($"Error showing dialogue message WITH name: {e}");
        }
    }

    /// <summary>
    /// Shows the string as it is, with no smart-string variables and no talent title. The retreat
    /// methods use it for the fixed can't-retreat message. History is registered before the box is
    /// shown, and errors are logged.
    /// </summary>
    private async Task ShowUnprocessedDialogueMessage(UnityEngine.Localization.LocalizedString localizedString)
    {
        try
        {
            var messageToShow = localizedString.GetLocalizedString();

            _BattleState.BattleHistory.RegisterDialogue(messageToShow, _effectSource);

            await DialogueBoxManager.Instance.ShowDialogueBoxWithText(messageToShow, true, null);
        }
        catch (Exception e)
        {
            Debug.LogError($"Error showing unprocessed dialogue message: {e}");
        }
    }

    /// <summary>
    /// Outside a turn the message is shown right away and awaited. During a turn it is queued on
    /// the BattleManager to appear after the current attack sequence, and this method returns
    /// without waiting for it. The text is fully processed now, so the variables reflect the source
    /// at queue time. maximumOfOne is passed through unchanged.
    /// </summary>
    public async Task ShowDialogueMessageAfterCurrentAttackSequence(
        UnityEngine.Localization.LocalizedString localizedString, bool maximumOfOne = false)
    {
        if (_BattleManager == null)
        {
            Debug.LogError("Cant add dialogue message because Battle manager is null");
            return;
        }

        var declutteredMessage = GetProcessedDialogueMessage(localizedString);
        var message = new BattleManager.EffectMessage(declutteredMessage, _effectSource);

        if (!_BattleManager.IsTurnInProgress)
        {
            await _BattleManager.DisplayMessageInBetweenTurns(message, maximumOfOne);
        }
        else
        {
            _BattleManager.AddMessageToShowAfterCurrentAttackSequence(message, maximumOfOne);
        }
    }

    /// <summary>
    /// With the default onlyShowToOwner, notifications from sources whose player state is not
    /// player 1 are dropped. Unlike the dialogue methods, nothing is written to battle history.
    /// </summary>
    public void ShowNotification(UnityEngine.Localization.LocalizedString notificationContent,
        bool onlyShowToOwner = true)
    {
        if (onlyShowToOwner && !_BattleState.IsStatePlayer1(_effectSource.GetEffectPlayerState()))
        {
            return;
        }

        var title = GetNotificationTitle();
        ProcessSmartStringVariables(notificationContent);

        NotificationsManager.Instance.DisplayNotification(title,
            notificationContent.GetLocalizedString());
    }


    /// <summary>
    /// Mutates the LocalizedString that is passed in, so the variables stay on that object for
    /// later lookups. owner_name is set whenever the source has a creature. Then at most one of
    /// talent_name or move_name is set, because each branch returns after setting its variable.
    /// </summary>
    private void ProcessSmartStringVariables(UnityEngine.Localization.LocalizedString localizedString)
    {
        if (_effectSource.TryGetSourceCreature() != null)
        {
            SetLocalizedStringVariable(localizedString, "owner_name", _effectSource.TryGetSourceCreature()?.CreatureName);
        }

        if (_effectSource is TalentInstance talentInstance)
        {
            SetLocalizedStringVariable(localizedString, "talent_name", talentInstance.TalentName);
            return;
        }

        if (_effectSource is AttackInstance attackInstance)
        {
            SetLocalizedStringVariable(localizedString, "move_name", attackInstance.AttackName);
            return;
        }
    }


    /// <summary>
    /// The heal VFX starts before the heal is awaited and plays whatever the BattleManager then
    /// does with the HealContext.
    /// </summary>
    public async Task HealCreature(CreatureInstance creature, int healAmount)
    {
        var healContext = new HealContext();
        healContext.healValue = healAmount;
        healContext.target = creature;
        healContext.healingSource = _effectSource;
        PlayVfx(ConstantsManager.VfxIndex.healVfx, creature, null);

        await _BattleManager.HealCreature(healContext);
    }

    /// <summary>
    /// Outside a battle (no BattleManager) health is reduced directly, no damage events run, and
    /// null is returned. For example, health 10 with damageAmount 3 becomes 7.
    /// </summary>
    public async Task<DamageContext> DamageCreatureWithoutAttackAnimation(CreatureInstance creature, int damageAmount)
    {
        if (_BattleManager == null)
        {
            creature.CurrentHealth -= damageAmount;
            return null;
        }

        var damageContext = new DamageContext(creature, damageAmount, _effectSource);
        return await DamageCreatureWithoutAttackAnimationWithSpecificContext(damageContext);
    }

    /// <summary>
    /// Uses the victim's own BattleManager, reached through its player state, rather than this
    /// source's. It returns the same context so callers can read what the damage handling wrote
    /// into it.
    /// </summary>
    public async Task<DamageContext> DamageCreatureWithoutAttackAnimationWithSpecificContext(
        DamageContext damageContext)
    {
        await damageContext.victim.CurrentPlayerState.BattleState.BattleManager
            .DamageCreatureThenTriggerAfterDamageEvent(damageContext);
        return damageContext;
    }

    /// <summary>
    /// Health is set to 0 first. A hidden 999-damage context then still runs through the normal
    /// damage path, so the after-damage events fire as they do for ordinary damage.
    /// </summary>
    public async Task InstantKillCreature(CreatureInstance creatureToKill)
    {
        if (creatureToKill == null)
        {
            Debug.LogWarning("Trying to instant kill a null creature");
            return;
        }

        creatureToKill.CurrentHealth = 0;

        var damageParameters = new DamageContext(creatureToKill, 999, _effectSource);
        damageParameters.HideDamageNumber = true;
        await DamageCreatureWithoutAttackAnimationWithSpecificContext(damageParameters);
    }

    /// <summary>
    /// The item goes to the source creature's player state, or to player 1 when the source has no
    /// creature, for example an item source. The awaited Task.CompletedTask finishes at once, so
    /// the method does not pause there.
    /// </summary>
    public async Task<ItemInstance> AddItem(ItemScriptableObject itemData)
    {
        if (_BattleState == null)
        {
            Debug.LogError("Trying to add item but battle state is null");
            await Task.CompletedTask;
        }


        var item = new ItemInstance(itemData);
        var inventoryWhereToAdd = _effectSource.TryGetSourceCreature()?.CurrentPlayerState
                                  ?? _BattleState.Player1State;

        _BattleManager.AddItem(item, inventoryWhereToAdd);
        return item;
    }

    /// <summary>
    /// Adds an existing item instance to an inventory the caller picks, through the BattleManager.
    /// </summary>
    public async Task AddItem(ItemInstance itemInstance, PlayerState inventoryWhereToAdd)
    {
        if (_BattleState == null)
        {
            Debug.LogError("Trying to add item but battle state is null");
            await Task.CompletedTask;
        }

        _BattleManager.AddItem(itemInstance, inventoryWhereToAdd);
    }

    /// <summary>
    /// Removal is delegated to the BattleManager, which owns the inventory bookkeeping.
    /// </summary>
    public async Task RemoveItem(ItemInstance itemInstance)
    {
        if (_BattleState == null)
        {
            Debug.LogError("Trying to remove item but battle state is null");
            await Task.CompletedTask;
        }

        _BattleManager.RemoveItem(itemInstance);
    }

    /// <summary>
    /// The creature goes to the hand, or to the draw pile when the hand has no room. Creatures
    /// given to player 1 are also recorded as discovered in the unlockables. The method runs
    /// synchronously and returns a completed task.
    /// </summary>
    public Task AddCreature(CreatureInstance creature, PlayerState playerState)
    {
        playerState.AddCardToHandOrDrawPileIfNoRoomLeft(creature);

        // if it's a player 1 creature, unlock it
        if (_BattleState.IsStatePlayer1(playerState))
        {
            UnlockablesManager.DiscoverCreature(creature.CreatureData);
        }

        return Task.CompletedTask;
    }


    /// <summary>
    /// Returns an empty TokenResult without touching the battle when the target or the token is
    /// null or the amount is 0. Otherwise it builds an Add context attributed to this source, and
    /// the target's BattleManager fills tokenResult while it applies the change.
    /// </summary>
    private async Task<TokenResult> AddTokenInstance(CreatureInstance target, TokenInstance tokenInstance)
    {
        if (target == null || tokenInstance == null || tokenInstance.Amount == 0)
        {
            return new TokenResult();
        }

        var addTokenContext = new TokenContext()
        {
            target = target,
            tokenInstance = tokenInstance,
            sourceThatAddedOrRemovedTheToken = _effectSource,
            tokenContextType = TokenContext.TokenContextType.Add,
        };


        await target?.CurrentPlayerState?.BattleState.BattleManager.ApplyTokenChange(addTokenContext);

        return addTokenContext.tokenResult;
    }

    /// <summary>
    /// Removes one specific token instance. Any exception is logged and turned into an empty
    /// TokenResult, so callers always get a result object.
    /// </summary>
    public async Task<TokenResult> RemoveTokenInstance(CreatureInstance target, TokenInstance tokenInstance)
    {
        try
        {
            var removeTokenContext = new TokenContext()
            {
                target = target,
                tokenInstance = tokenInstance,
                sourceThatAddedOrRemovedTheToken = _effectSource,
                tokenContextType = TokenContext.TokenContextType.Remove,
                tokenType = TokenContext.TokenType.Instance,
            };

            await target.CurrentPlayerState.BattleState.BattleManager.ApplyTokenChange(removeTokenContext);

            return removeTokenContext.tokenResult;
        }
        catch (Exception e)
        {
            Debug.LogError($"Error removing token instance: {e}");
            return new TokenResult();
        }
    }

    /// <summary>
    /// Removes by token data rather than by instance, and tokenType tells ApplyTokenChange which
    /// field to match. There is no catch here, so exceptions reach the caller.
    /// </summary>
    public async Task<TokenResult> RemoveTokenScriptableObject(CreatureInstance target,
        TokenScriptableObject tokenData)
    {
        var removeTokenContext = new TokenContext()
        {
            target = target,
            tokenScriptableObject = tokenData,
            sourceThatAddedOrRemovedTheToken = _effectSource,
            tokenContextType = TokenContext.TokenContextType.Remove,
            tokenType = TokenContext.TokenType.ScriptableObject,
        };
        await target.CurrentPlayerState.BattleState.BattleManager.ApplyTokenChange(removeTokenContext);

        return removeTokenContext.tokenResult;
    }


    /// <summary>
    /// A null settings argument is replaced by default TokenSettings before the instance is built.
    /// </summary>
    public async Task<TokenResult> AddToken(CreatureInstance target, TokenScriptableObject tokenData,
        TokenInstance.TokenSettings settings = null)
    {
        if (settings == null)
        {
            settings = new TokenInstance.TokenSettings();
        }

        var tokenInstance = new TokenInstance(tokenData, settings);
        return await AddTokenInstance(target, tokenInstance);
    }

    /// <summary>
    /// The sign selects the token and the magnitude becomes the amount: +2 gives a speed token with
    /// Amount 2, and -2 gives a slow token with Amount 2. A value of 0 gives Amount 0, which
    /// AddTokenInstance rejects with an empty result.
    /// </summary>
    public async Task<TokenResult> AddSpeedToken(CreatureInstance target, int speedBoost,
        TokenInstance.TokenSettings settings = null)
    {
        var tokenToApply = _BattleManager.battleConfig.speedToken;
        if (speedBoost < 0)
        {
            tokenToApply = _BattleManager.battleConfig.slowToken;
        }

        if (settings == null)
        {
            settings = new TokenInstance.TokenSettings();
        }

        var tokenInstance = new TokenInstance(tokenToApply, settings);
        tokenInstance.Amount = Mathf.Abs(speedBoost);
        return await AddTokenInstance(target, tokenInstance);
    }

    /// <summary>
    /// Mirrors AddSpeedToken: a non-negative boost uses the attack token and a negative boost uses
    /// the weak token, with Amount equal to the absolute value. For example, -3 gives a weak token
    /// with Amount 3.
    /// </summary>
    public async Task<TokenResult> AddDamageToken(CreatureInstance target, int damageBoost,
        TokenInstance.TokenSettings settings = null)
    {
        var tokenToApply = _BattleManager.battleConfig.attackToken;
        if (damageBoost < 0)
        {
            tokenToApply = _BattleManager.battleConfig.weakToken;
        }

        if (settings == null)
        {
            settings = new TokenInstance.TokenSettings();
        }

        var tokenInstance = new TokenInstance(tokenToApply, settings);
        tokenInstance.Amount = Mathf.Abs(damageBoost);
        return await AddTokenInstance(target, tokenInstance);
    }

    /// <summary>
    /// Returns null when there is no battle state.
    /// </summary>
    public BattlePosition GetCreatureBattlePosition(CreatureInstance creature)
    {
        return _BattleState?.GetCreatureBattlePosition(creature);
    }

    /// <summary>
    /// False when either creature is null or has no board position. Otherwise it checks whether the
    /// second position is among the battle state's adjacent positions of the first.
    /// </summary>
    public bool AreCreaturesAdjacent(CreatureInstance creature1, CreatureInstance creature2)
    {
        if (creature1 == null || creature2 == null)
        {
            return false;
        }

        var battlePosition1 = GetCreatureBattlePosition(creature1);
        var battlePosition2 = GetCreatureBattlePosition(creature2);
        if (battlePosition1 == null || battlePosition2 == null)
        {
            return false;
        }

        return _BattleState
            .GetAdjacentPositions(battlePosition1)
            .Contains(battlePosition2);
    }

    /// <summary>
    /// True only when creature2 appears in the board-ally list of creature1's player state.
    /// </summary>
    public bool AreCreatureAllies(CreatureInstance creature1, CreatureInstance creature2)
    {
        if (creature1 == null || creature2 == null)
        {
            return false;
        }

        return GetCreatureAllies(creature1).Contains(creature2);
    }

    /// <summary>
    /// Compares only the IsPlayer2Creature flags, so creatures in hand or in piles count as well,
    /// and a creature compared with itself gives true.
    /// </summary>
    public bool AreCreaturesOnTheSameTeam(CreatureInstance creature1, CreatureInstance creature2)
    {
        if (creature1 == null || creature2 == null)
        {
            return false;
        }

        return creature1.IsPlayer2Creature == creature2.IsPlayer2Creature;
    }

    public bool IsCreatureFromPlayer1(CreatureInstance creature) => _BattleState.IsCreatureFromPlayer1(creature);


    /// <summary>
    /// Assigns a StringVariable under variableName, replacing any variable already stored under
    /// that name on this LocalizedString.
    /// </summary>
    public static void SetLocalizedStringVariable(
        UnityEngine.Localization.LocalizedString localizedString,
        string variableName,
        string variableValue)
    {
        localizedString[variableName] = new UnityEngine.Localization.SmartFormat.PersistentVariables.StringVariable
        {
            Value = variableValue
        };
    }

    /// <summary>
    /// An empty string gives "". The locale is found by matching Identifier.Code. If none matches,
    /// a warning is logged and the string is returned in the current locale. Otherwise the override
    /// is set only for this one lookup.
    /// </summary>
    public static string GetStringInSpecificLanguage(UnityEngine.Localization.LocalizedString localizedString,
        string localeCode)
    {
        if (localizedString.IsEmpty)
            return "";

        UnityEngine.Localization.Locale localeToGet = null;
        var locales = UnityEngine.Localization.Settings.LocalizationSettings.AvailableLocales.Locales;
        foreach (var locale in locales)
        {
            if (locale.Identifier.Code == localeCode)
            {
                localeToGet = locale;
                break;
            }
        }

        if (localeToGet == null)
        {
            UnityEngine.Debug.LogWarning($"Locale with code '{localeCode}' not found.");
            return localizedString.GetLocalizedString();
        }

        localizedString.LocaleOverride = localeToGet;
        var result = localizedString.GetLocalizedString();

        // Reset to null to use the default locale again
        localizedString.LocaleOverride = null;

        return result;
    }

    /// <summary>
    /// Returns an empty list for a null creature or for one without a player state.
    /// </summary>
    public List<CreatureInstance> GetCreatureAllies(CreatureInstance creature)
    {
        if (creature == null)
        {
            return new List<CreatureInstance>();
        }

        return creature.CurrentPlayerState?.GetBoardAllies(creature) ?? new List<CreatureInstance>();
    }

    /// <summary>
    /// Collects board, hand, graveyard, draw pile and discard pile, then appends the creature
    /// itself. A creature already held in one of those collections therefore appears twice, which
    /// does not change the Max taken by GetRandomTalent and GetRandomMove.
    /// </summary>
    public List<CreatureInstance> GetCreatureEntireDeck(CreatureInstance creature)
    {
        if (creature == null)
        {
            return new List<CreatureInstance>();
        }

        var creatures = new List<CreatureInstance>();
        creatures.AddRange(creature.CurrentPlayerState.BoardCreatures.Values);
        creatures.AddRange(creature.CurrentPlayerState.Hand);
        creatures.AddRange(creature.CurrentPlayerState.Graveyard);
        creatures.AddRange(creature.CurrentPlayerState.DrawPile);
        creatures.AddRange(creature.CurrentPlayerState.DiscardPile);
        creatures.Add(creature);
        return creatures;
    }

    /// <summary>
    /// Returns the opposing player's board creatures, or an empty list when there is no
    /// BattleManager or battle state.
    /// </summary>
    public List<CreatureInstance> GetCreatureEnemies(CreatureInstance creature)
    {
        if (creature == null)
        {
            return new List<CreatureInstance>();
        }

        return _BattleManager?.BattleState?.GetOpponentPlayerState(creature).BoardCreatures.Values.ToList() ??
               new List<CreatureInstance>();
    }

    /// <summary>
    /// Player 1's board creatures come first, then player 2's.
    /// </summary>
    public List<CreatureInstance> GetAllCreaturesOnBoard()
    {
        var allCreatures = new List<CreatureInstance>();
        allCreatures.AddRange(_BattleManager?.BattleState?.Player1State.BoardCreatures.Values.ToList() ??
                              new List<CreatureInstance>());
        allCreatures.AddRange(_BattleManager?.BattleState?.Player2State.BoardCreatures.Values.ToList() ??
                              new List<CreatureInstance>());
        return allCreatures;
    }

    /// <summary>
    /// Builds the position one slot higher on the same side and returns whatever creature
    /// GetCreature finds there.
    /// </summary>
    public CreatureInstance GetAllyOnTheRight(CreatureInstance creature)
    {
        var position = GetCreatureBattlePosition(creature);
        var positionToCheck = new BattlePosition(_BattleState, position.slotId + 1, position.isPlayer1);
        return positionToCheck.GetCreature();
    }

    /// <summary>
    /// Builds the position one slot lower on the same side.
    /// </summary>
    public CreatureInstance GetAllyOnTheLeft(CreatureInstance creature)
    {
        var position = GetCreatureBattlePosition(creature);
        var positionToCheck = new BattlePosition(_BattleState, position.slotId - 1, position.isPlayer1);
        return positionToCheck.GetCreature();
    }

    public List<BattlePosition> GetAlliedPositions(BattlePosition source)
    {
        return _BattleState.GetAlliedPositions(source);
    }

    /// <summary>
    /// Inside a battle the board's selection menu is used. Otherwise the run-level menu asks the
    /// player.
    /// </summary>
    public async Task<List<T>> AskForCardSelection<T>(List<T> cards,
        CardSelectionMenu.MenuSettings menuSettings = null)
        where T : CardInstance
    {
        var selectCardsMenu = _BattleManager != null
            ? _BattleManager.boardDisplayManager.cardSelectionMenu
            : RunManager.Instance.CardSelectionMenu;

        return await selectCardsMenu.AskForCardSelection<T>(cards, menuSettings);
    }

    /// <summary>
    /// Builds or reuses a situational token for a creature without attaching it. A cached token is
    /// matched by data first, then through the id map. A match has its Amount overwritten, not
    /// added to, and its data reset to tokenToApply. Calling with amount 3 and then amount 5 for
    /// the same creature and data returns one instance with Amount 5. Otherwise a new situational
    /// token owned by the creature is stored in both dictionaries.
    /// </summary>
    public TokenInstance GenerateSituationalToken(CreatureInstance creature, TokenScriptableObject tokenToApply,
        int amount = 1)
    {
        if (spawnedTokens == null)
        {
            spawnedTokens = new Dictionary<CreatureInstance, List<TokenInstance>>();
        }

        if (spawnedTokensBasedOnId == null)
        {
            spawnedTokensBasedOnId = new Dictionary<string, TokenScriptableObject>();
        }

        if (!spawnedTokens.ContainsKey(creature))
        {
            spawnedTokens.Add(creature, new List<TokenInstance>());
        }

        if (spawnedTokens.ContainsKey(creature))
        {
            var foundToken = spawnedTokens[creature].FirstOrDefault(x => x.TokenData == tokenToApply);
            if (foundToken == null)
            {
                foreach (var token in spawnedTokensBasedOnId)
                {
                    if (token.Value == tokenToApply)
                    {
                        foundToken = spawnedTokens[creature].FirstOrDefault(x => x.UniqueId == token.Key);
                        if (foundToken != null)
                        {
                            break;
                        }
                    }
                }
            }


            if (foundToken != null)
            {
                foundToken.Amount = amount;
                foundToken.SetTokenData(tokenToApply, skipResetingDescription: true);
                return foundToken;
            }
        }

        var newToken = new TokenInstance(tokenToApply, new TokenInstance.TokenSettings()
        {
            isSituational = true
        });
        newToken.Owner = creature;
        newToken.Amount = amount;
        spawnedTokens[creature].Add(newToken);
        spawnedTokensBasedOnId.Add(newToken.UniqueId, tokenToApply);
        return newToken;
    }

    /// <summary>
    /// Matches by TokenData reference across all of the creature's token instances.
    /// </summary>
    public bool HasToken(CreatureInstance creature, TokenScriptableObject tokenScriptableObject)
    {
        return creature.TokenInstances.Any(x => x.TokenData == tokenScriptableObject);
    }

    /// <summary>
    /// Returns null for a null creature. Otherwise the battle state finds the opposing creature.
    /// </summary>
    public CreatureInstance GetOpposingEnemy(CreatureInstance creature)
    {
        if (creature == null)
        {
            return null;
        }

        return _BattleManager.BattleState.GetOpposingCreature(creature);
    }

    /// <summary>
    /// The clone is flagged temporary and shares the original's player state. It is not placed
    /// anywhere.
    /// </summary>
    public CreatureInstance GenerateTemporaryCreature(CreatureInstance creatureToCopy)
    {
        var creature = creatureToCopy.Clone();
        creature.IsTemporary = true;
        creature.CurrentPlayerState = creatureToCopy.CurrentPlayerState;
        return creature;
    }

    /// <summary>
    /// Builds a fresh temporary instance from data, bound to the given player state but not added
    /// to its hand, board or piles.
    /// </summary>
    public CreatureInstance GenerateTemporaryCreature(CreatureScriptableObject creatureToCreate,
        PlayerState playerState)
    {
        var creature = new CreatureInstance(creatureToCreate)
        {
            IsTemporary = true,
            CurrentPlayerState = playerState,
        };

        return creature;
    }

    /// <summary>
    /// In battle, the VFX plays at the target's board position with a computed direction. Outside
    /// battle, if the items menu exists, it spawns on the target's card displayer. With neither,
    /// nothing plays. Errors become warnings so an effect is never interrupted by visuals.
    /// </summary>
    public void PlayVfx(VfxDataScriptableObject vfxData, CreatureInstance target,
        CreatureInstance directionalTarget = null)
    {
        if (vfxData == null)
        {
            Debug.LogWarning("Can't play VFX because it's null");
            return;
        }
        
        try
        {
            var vfxVariables = new VfxVariables();
            if (_BattleManager != null)
            {
                ProcessEnemyDirection(vfxVariables);
                _BattleManager.boardDisplayManager.PlayVfx(vfxData, _BattleState.GetCreatureBattlePosition(target),
                    vfxVariables);
            }
            else if (RunManager.Instance != null && RunManager.Instance.ItemsOutsideBattleMenu != null)
            {
                var item = RunManager.Instance.ItemsOutsideBattleMenu.GetCardDisplayer(target);
                VfxFactory.SpawnVfx(vfxData, item.transform, vfxVariables);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning($"Error playing VFX: {e} {e.StackTrace}");
        }

        // Picks the creature the arrow points to: an explicit directionalTarget first, then the
        // target when it is not the source creature, then, for attacks, the attack's target or
        // closest creature. It stores the world-space vector from the source card to that creature
        // as "Target Direction".
        void ProcessEnemyDirection(VfxVariables vfxVariables)
        {
            CreatureInstance findTheOneWhoWillReceiveTheArrow = null;
            var myPosition = _effectSource.TryGetSourceCreature();
            if (directionalTarget != null)
            {
                findTheOneWhoWillReceiveTheArrow = directionalTarget;
            }
            else if (target != myPosition)
            {
                // my dude got hit by someone else
                findTheOneWhoWillReceiveTheArrow = target;
            }
            else if (_effectSource is AttackInstance attack)
            {
                // my dude hit someone
                findTheOneWhoWillReceiveTheArrow = attack.AttackEffect.TargetOrClosestCreature;
            }

            var boardDisplayManager = _BattleState.BattleManager.boardDisplayManager;
            var otherRectTransformPosition = default(RectTransform);
            // When nobody receives the arrow, for example a talent affecting its own creature, the
            // direction points from the source card to its own slot's RectTransform instead.
            if (findTheOneWhoWillReceiveTheArrow == null)
            {
                var slotId = _BattleState.GetCreatureBattlePosition(myPosition).slotId;
                otherRectTransformPosition =
                    boardDisplayManager.GetCardSlotRectTransform(slotId, myPosition.IsPlayer2Creature);
            }
            else
            {
                otherRectTransformPosition =
                    boardDisplayManager.GetCardRectTransform(findTheOneWhoWillReceiveTheArrow);
            }

            if (otherRectTransformPosition == null || myPosition == null)
            {
                return;
            }

            var myRectTransformPosition =
                boardDisplayManager.GetCardRectTransform(myPosition);
            var direction = otherRectTransformPosition.position - myRectTransformPosition.position;
            vfxVariables.vector3s.Add("Target Direction", direction);
        }
    }

    /// <summary>
    /// Adds straight to the remaining whistle uses, so a negative amount reduces them.
    /// </summary>
    public void IncreaseWhistleUsage(int increaseAmount)
    {
        RetreatWhistleManager.Instance.NumberOfUsesLeft += increaseAmount;
    }

    /// <summary>
    /// A blocked retreat plays the blocked animation when a board display exists, shows the fixed
    /// message and pauses 500 ms, leaving the creature in place. A successful one retreats through
    /// the BattleManager, takes the creature out of the discard pile if it is there (and out of the
    /// draw pile for player 2), returns it to hand or draw pile, then waits 500 ms.
    /// </summary>
    public async Task RetreatToHand(CreatureInstance creature, bool forceRetreat = false)
    {
        if (!CanRetreat(creature, forceRetreat))
        {
            // execute invalid retreat attempt
            if (BoardDisplayManager.Instance != null)
            {
                BoardDisplayManager.Instance.PlayRetreatBlockedAnimation(creature);
            }

            await ShowUnprocessedDialogueMessage(ConstantsManager.BattleConfig.cantRetreatMessage);
            await UniTask.Delay(500);
            return;
        }

        await _BattleManager.RetreatCreature(creature);

        if (creature.CurrentPlayerState.DiscardPile.Contains(creature))
        {
            creature.CurrentPlayerState.DiscardPile.Remove(creature);
        }

        if (creature.IsPlayer2Creature)
        {
            creature.CurrentPlayerState.DrawPile.Remove(creature);
        }

        creature.CurrentPlayerState.AddCardToHandOrDrawPileIfNoRoomLeft(creature);
        await UniTask.Delay(500);
    }


    /// <summary>
    /// Uses the same blocked-retreat handling as RetreatToHand, but a successful retreat stops
    /// after the BattleManager's RetreatCreature, with no return to hand.
    /// </summary>
    public async Task RetreatToDiscardPile(CreatureInstance creature, bool forceRetreat = false)
    {
        if (!CanRetreat(creature, forceRetreat))
        {
            // execute invalid retreat attempt
            if (BoardDisplayManager.Instance != null)
            {
                BoardDisplayManager.Instance.PlayRetreatBlockedAnimation(creature);
            }

            await ShowUnprocessedDialogueMessage(ConstantsManager.BattleConfig.cantRetreatMessage);
            await UniTask.Delay(500);
            return;
        }

        await _BattleManager.RetreatCreature(creature);
    }

    public async Task DiscardHandCardToDiscardPile(CreatureInstance handCard)
    {
        await _BattleManager.DiscardHandCard(handCard);
    }

    /// <summary>
    /// forceRetreat skips every check. Without a RetreatWhistleManager the retreat is always
    /// allowed. Otherwise the manager decides for this creature.
    /// </summary>
    private bool CanRetreat(CreatureInstance creature, bool forceRetreat = false)
    {
        if (forceRetreat)
        {
            return true;
        }

        return
            RetreatWhistleManager.Instance == null ||
            RetreatWhistleManager.Instance.IsCreatureRetreatable(creature);
    }

    /// <summary>
    /// Clones the token, rebinds it to the new owner and force-adds it, bypassing ApplyTokenChange.
    /// The original is force-removed from its current Owner only when requested. Both owners
    /// regroup their tokens afterwards.
    /// </summary>
    public Task TransferToken(TokenInstance tokenToTransfer, CreatureInstance newOwner,
        bool removeTokenFromOldOwner = true)
    {
        var tokenInstance = tokenToTransfer.Clone();
        tokenInstance.RefreshTokenProperties(newOwner);
        newOwner.ForceAddTokenInstance(tokenInstance);
        newOwner.RefreshTokensGrouping();

        if (removeTokenFromOldOwner)
        {
            tokenToTransfer.Owner.ForceRemoveTokenInstance(tokenToTransfer);
            tokenToTransfer.Owner.RefreshTokensGrouping();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Changes the token's data in place while keeping its description, then regroups the owner's
    /// tokens so the display reflects the new type.
    /// </summary>
    public Task TransformToken(TokenInstance tokenToTransform, TokenScriptableObject newTokenData)
    {
        tokenToTransform.SetTokenData(newTokenData, skipResetingDescription: true);
        tokenToTransform.Owner.RefreshTokensGrouping();
        return Task.CompletedTask;
    }

    public async Task MoveCardToOtherSlot(CreatureInstance creatureInstance, int newSlotId, bool skipAnimation = false)
    {
        await _BattleManager.MoveCardToOtherSlot(creatureInstance, newSlotId, skipAnimation);
    }

    /// <summary>
    /// The disabled move is written onto the token effect after the token is added. If no token was
    /// added, or the effect is not a DisableMoveTokenEffect, the index or the cast throws, the
    /// error is logged, and no move is set.
    /// </summary>
    public async Task AddMoveDisabler(CreatureInstance target, AttackInstance move)
    {
        var tokenResult = await AddToken(target, ConstantsManager.BattleConfig.moveDisablerToken);
        try
        {
            var tokenEffect = (DisableMoveTokenEffect)tokenResult.TokensAdded[0].TokenEffect;
            tokenEffect.moveToDisable = move;
        }
        catch (Exception e)
        {
            Debug.LogError($"Error disabling move: {e}");
        }
    }

    public static void AddRandomCurseToCreature(CreatureInstance creature,
        SeededNumberGenerator _seededNumberGenerator = null)
    {
        DiaryEventAPI.AddRandomCurseToCreature(creature, _seededNumberGenerator);
    }

    /// <summary>
    /// The highest DangerLevel across the source creature's entire deck is passed to the talent
    /// picker. With excludeOwnerTalents, the source creature's current talents are excluded.
    /// </summary>
    public TalentScriptableObject GetRandomTalent(bool excludeOwnerTalents, SeededNumberGenerator seededNumberGenerator)
    {
        var highestMultiplierInTeams = GetCreatureEntireDeck(_effectSource.TryGetSourceCreature())
            .Max(x => x.DangerLevel);

        var excludeTalentsList = new List<TalentScriptableObject>();
        if (excludeOwnerTalents)
        {
            var creature = _effectSource.TryGetSourceCreature();
            if (creature != null)
            {
                excludeTalentsList.AddRange(
                    creature.TalentInstances.ConvertAll(x => x.TalentData)
                );
            }
        }


        return DiaryEventAPI.GetRandomTalent(seededNumberGenerator, excludeTalentsList, highestMultiplierInTeams);
    }

    /// <summary>
    /// Same approach as GetRandomTalent, but for moves, excluding the source creature's current
    /// moves when requested.
    /// </summary>
    public AttackScriptableObject GetRandomMove(bool excludeOwnerMoves, SeededNumberGenerator seededNumberGenerator)
    {
        var highestMultiplierInTeams = GetCreatureEntireDeck(_effectSource.TryGetSourceCreature())
            .Max(x => x.DangerLevel);

        var excludeMovesList = new List<AttackScriptableObject>();
        if (excludeOwnerMoves)
        {
            var creature = _effectSource.TryGetSourceCreature();
            if (creature != null)
            {
                excludeMovesList.AddRange(
                    creature.AttackInstances.ConvertAll(x => x.AttackData)
                );
            }
        }

        return DiaryEventAPI.GetRandomMove(seededNumberGenerator, excludeMovesList, highestMultiplierInTeams);
    }

    /// <summary>
    /// Uses ascendedAbomination whenever the evolution database has no ascended version for this
    /// creature and type.
    /// </summary>
    public CreatureScriptableObject GetAscendedCreature(CreatureInstance creatureToAscend,
        EvolutionDatabaseScriptableObject.EvolutionType evolutionType)
    {
        var ascendedCreatureData =
            ConstantsManager.BattleConfig.evolutionDatabase.GetAscendedVersion(creatureToAscend.CreatureData,
                evolutionType);
        if (ascendedCreatureData != null)
        {
            return ascendedCreatureData;
        }

        return ConstantsManager.BattleConfig.ascendedAbomination;
    }

    /// <summary>
    /// Builds the evolved creature on the same side, with IsTemporary taken from the argument.
    /// Mutations are moved over (ToList allows removal while looping) and re-owned. Visible,
    /// non-situational tokens are cloned onto it, and the originals stay on the old creature.
    /// </summary>
    public async Task<CreatureInstance> EvolveCreature(CreatureInstance creatureToEvolve,
        EvolutionDatabaseScriptableObject.EvolutionType evolutionType, bool isTemporary)
    {
        var position = GetCreatureBattlePosition(creatureToEvolve).slotId;
        var playerSide = creatureToEvolve.CurrentPlayerState;

        var ascendedCreatureInstance = GenerateTemporaryCreature(
            GetAscendedCreature(creatureToEvolve, evolutionType), playerSide);

        ascendedCreatureInstance.IsTemporary = isTemporary;

        var battleManager = _BattleManager;


        foreach (var mutation in creatureToEvolve.Mutations.ToList())
        {
            ascendedCreatureInstance.Mutations.Add(mutation);
            creatureToEvolve.Mutations.Remove(mutation);
            mutation.RefreshMutationOwner(ascendedCreatureInstance);
        }

        foreach (var tokenInstance in creatureToEvolve.TokenInstances)
        {
            if (tokenInstance.IsInvisible || tokenInstance.IsSituational)
            {
                continue;
            }

            var newTokenInstance = tokenInstance.Clone();
            newTokenInstance.RefreshTokenProperties(ascendedCreatureInstance);
            ascendedCreatureInstance.ForceAddTokenInstance(newTokenInstance);
        }


        // The displayer is taken from the old creature before ReplaceBoardCreature swaps the board
        // entry, and the evolve animation then runs on that card with the new instance.
        var initialCreatureCardDisplayer = battleManager.boardDisplayManager.GetCardDisplayer(creatureToEvolve);
        battleManager.ReplaceBoardCreature(creatureToEvolve, ascendedCreatureInstance);

        await initialCreatureCardDisplayer.PlayEvolveAnimation(ascendedCreatureInstance);

        // Only player 1 evolutions count as discovered, and an abomination result also unlocks its
        // achievement.
        if (!creatureToEvolve.IsPlayer2Creature)
        {
            UnlockablesManager.DiscoverCreature(ascendedCreatureInstance.CreatureData);

            if (ascendedCreatureInstance.CreatureData == ConstantsManager.BattleConfig.ascendedAbomination)
            {
                AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.GetAbominationInTeam);
            }
        }


        return ascendedCreatureInstance;
    }

    /// <summary>
    /// Searches every creature of player 1, then of player 2, and returns null when no UniqueId
    /// matches.
    /// </summary>
    public CreatureInstance GetCreatureById(string uniqueId)
    {
        var foundCreature = _BattleState.Player1State.GetEverySingleOneCreature()
            .FirstOrDefault(x => x.UniqueId == uniqueId);
        if (foundCreature != null)
        {
            return foundCreature;
        }

        foundCreature = _BattleState.Player2State.GetEverySingleOneCreature().FirstOrDefault(x =>
            x.UniqueId == uniqueId);
        return foundCreature;
    }
}
