/*
 * Runtime copy of a status token on a creature. It holds current token data and the initial data
 * it can be reset to, its own TokenSettings (stack, turns left, situational flag), a cloned
 * effect, turn bookkeeping and a non-serialized owner. Amount and StayAfterRetreat are not stored.
 * They are computed on each read through modifiers from the owner's battle manager and fall back
 * to the stored values without a battle. SetTokenData swaps the data, and with it the effect.
 * Clone and TokenInstanceSnapshot copy settings and effect so that no two instances share them,
 * and rebind the effect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TokenInstance : IEffectSource
{
    // How a token is applied: its stack and its duration (-1: until removed)
    [Serializable]
    public class TokenSettings
    {
        /// <summary>
        /// A new token is a stack of one by default.
        /// </summary>
        public int Amount = 1;
        public int NumberOfTurnsLeft = -1;
        public bool isSituational;

        /// <summary>
        /// A shallow copy is enough, as every field is a value type.
        /// </summary>
        public TokenSettings Clone() => (TokenSettings)MemberwiseClone();
    }

    /// <summary>
    /// Starts equal to tokenData; only a lasting SetTokenData call changes it afterwards.
    /// </summary>
    [SerializeField]
    private TokenScriptableObject initialTokenData;

    [SerializeField]
    private TokenScriptableObject tokenData;

    [SerializeField]
    private TokenSettings settings;

    [SerializeField]
    private AbstractTokenEffect tokenEffect;

    [SerializeField]
    private string uniqueId;

    [SerializeField]
    private bool dontCountDownFirstTurn;

    [SerializeField]
    private int turnWhenTokenWasAdded;

    [SerializeField]
    private bool stayAfterBattleEnd;

    /// <summary>
    /// Not serialized: null after loading until Owner or RefreshTokenProperties sets it, which
    /// turns off the Amount and StayAfterRetreat modifiers.
    /// </summary>
    [NonSerialized]
    private CreatureInstance owner;

    public TokenInstance(TokenScriptableObject tokenData, TokenSettings settings)
    {
        initialTokenData = tokenData;
        this.tokenData = tokenData;
        // Copied so that the caller can reuse its settings object; null gives the defaults (amount
        // 1, infinite duration).
        this.settings = settings?.Clone() ?? new TokenSettings();
        // Example: settings with -1 on a token whose data limits turns to a default of 3 start
        // with 3 turns. A token without a limit keeps -1 (infinite), and an explicit value of 0 or
        // more is kept as given.
        if (this.settings.NumberOfTurnsLeft < 0 && tokenData.HasLimitedNumberOfTurns)
            this.settings.NumberOfTurnsLeft = tokenData.DefaultNumberOfTurns;

        uniqueId = Guid.NewGuid().ToString();
        tokenEffect = tokenData.tokenEffect?.Clone();
        tokenEffect?.Initialize(this);
    }

    public TokenScriptableObject TokenData => tokenData;
    public TokenScriptableObject InitialTokenData => initialTokenData;
    public AbstractTokenEffect TokenEffect => tokenEffect;
    public TokenSettings Settings => settings;
    public string UniqueId => uniqueId;

    public CreatureInstance Owner
    {
        get => owner;
        set => owner = value;
    }

    // The stack as the board sees it: token amount modifiers (e.g. doubled stat changes) apply on top of the settings
    public int Amount
    {
        get
        {
            int amount = settings.Amount;
            BattleManager battleManager = owner?.CurrentPlayerState?.BattleState?.BattleManager;
            if (battleManager != null)
            {
                foreach (ITokenAmountModifier modifier in battleManager.CurrentFrameTokenAmountModifiers)
                {
                    // Each modifier receives the amount left by the previous ones, so effects such
                    // as doubling chain in board order.
                    modifier.ModifyTokenAmount(this, ref amount);
                }
            }

            return amount;
        }
        // Writes the raw stack. With a doubling modifier active, setting 2 reads back as 4.
        set => settings.Amount = value;
    }

    public int NumberOfTurnsLeft
    {
        get => settings.NumberOfTurnsLeft;
        set => settings.NumberOfTurnsLeft = value;
    }

    public bool HasInfiniteDuration => settings.NumberOfTurnsLeft < 0;
    public bool IsSituational => settings.isSituational;

    public bool DontCountDownFirstTurn
    {
        get => dontCountDownFirstTurn;
        set => dontCountDownFirstTurn = value;
    }

    public int TurnWhenTokenWasAdded
    {
        get => turnWhenTokenWasAdded;
        set => turnWhenTokenWasAdded = value;
    }

    public bool StayAfterBattleEnd
    {
        get => stayAfterBattleEnd;
        set => stayAfterBattleEnd = value;
    }

    // The creature's own abilities count too: it has already left the board when its tokens are cleared
    public bool StayAfterRetreat
    {
        get
        {
            bool forceStay = tokenData.StayAfterRetreat;
            BattleManager battleManager = owner?.CurrentPlayerState?.BattleState?.BattleManager;
            if (battleManager == null)
                return forceStay;

            // The board's triggers are not enough alone: the owner's own triggers are added below,
            // because it has already left the board.
            List<ITokenForceStayAfterRetreatModifier> modifiers =
                battleManager.GetAllTriggersInBoard<ITokenForceStayAfterRetreatModifier>();
            modifiers.AddRange(owner.GetTriggers<ITokenForceStayAfterRetreatModifier>(true, true, false));
            foreach (ITokenForceStayAfterRetreatModifier modifier in modifiers)
            {
                modifier.ModifyForceStayAfterRetreat(this, ref forceStay);
            }

            return forceStay;
        }
    }

    public string TokenName => tokenData.TokenName.GetLocalizedString();
    public string TokenDescription => tokenData.TokenDescription;
    public Sprite Icon => tokenData.illustration;
    public Sprite Illustration => tokenData.illustration;
    public TokenScriptableObject.TokenTypeEnum TokenType => tokenData.TokenType;
    public bool IsStackable => tokenData.IsStackable;
    public bool IsInvisible => tokenData.IsInvisible;
    public bool DontGroupTokensTogether => tokenData.DontGroupTokensTogether;
    public VfxDataScriptableObject VfxOnReceiveToken => tokenData.VfxOnReceiveToken;

    // Token modifiers change the data for a moment (false); a lasting change (true) also becomes the data the token is reset to
    public void SetTokenData(TokenScriptableObject newTokenData, bool skipResetingDescription)
    {
        // Recorded even when the data is unchanged, so a lasting change to the current data is
        // still remembered.
        if (skipResetingDescription)
            initialTokenData = newTokenData;

        // The same data keeps the current effect and its state.
        if (tokenData == newTokenData)
            return;

        tokenData = newTokenData;
        // A fresh effect from the new data; the old effect's state is dropped.
        tokenEffect = newTokenData.tokenEffect?.Clone();
        tokenEffect?.Initialize(this);
    }

    public void RefreshTokenProperties(CreatureInstance newOwner)
    {
        owner = newOwner;
        // Rebinds the effect so it sees the new owner.
        tokenEffect?.Initialize(this);
    }

    public TokenInstance Clone()
    {
        TokenInstance clone = (TokenInstance)MemberwiseClone();
        // Without this the clone would share settings with the original, and changing one's stack
        // would change the other's.
        clone.settings = settings.Clone();
        clone.uniqueId = Guid.NewGuid().ToString();
        clone.tokenEffect = tokenEffect?.Clone();
        // Binds the cloned effect to the clone, not to the original.
        clone.tokenEffect?.Initialize(clone);
        return clone;
    }

    PlayerState IEffectSource.GetEffectPlayerState() => owner?.CurrentPlayerState;

    CreatureInstance IEffectSource.TryGetSourceCreature() => owner;

    public class TokenInstanceSnapshot
    {
        private readonly TokenScriptableObject initialTokenData;
        private readonly TokenScriptableObject tokenData;
        private readonly TokenSettings settings;
        private readonly AbstractTokenEffect tokenEffect;
        private readonly bool dontCountDownFirstTurn;
        private readonly int turnWhenTokenWasAdded;
        private readonly bool stayAfterBattleEnd;
        private readonly CreatureInstance owner;

        public TokenInstanceSnapshot(TokenInstance tokenInstance)
        {
            initialTokenData = tokenInstance.initialTokenData;
            tokenData = tokenInstance.tokenData;
            // Cloned so that later stack or turn changes do not reach the snapshot.
            settings = tokenInstance.settings.Clone();
            tokenEffect = tokenInstance.tokenEffect?.Clone();
            dontCountDownFirstTurn = tokenInstance.dontCountDownFirstTurn;
            turnWhenTokenWasAdded = tokenInstance.turnWhenTokenWasAdded;
            stayAfterBattleEnd = tokenInstance.stayAfterBattleEnd;
            owner = tokenInstance.owner;
        }

        public void Restore(TokenInstance tokenInstance)
        {
            tokenInstance.initialTokenData = initialTokenData;
            tokenInstance.tokenData = tokenData;
            // Cloned again so the snapshot can be restored more than once without sharing
            // settings.
            tokenInstance.settings = settings.Clone();
            tokenInstance.dontCountDownFirstTurn = dontCountDownFirstTurn;
            tokenInstance.turnWhenTokenWasAdded = turnWhenTokenWasAdded;
            tokenInstance.stayAfterBattleEnd = stayAfterBattleEnd;
            tokenInstance.owner = owner;
            tokenInstance.tokenEffect = tokenEffect?.Clone();
            // Rebinds the restored effect to the token it now belongs to.
            tokenInstance.tokenEffect?.Initialize(tokenInstance);
        }
    }
}
