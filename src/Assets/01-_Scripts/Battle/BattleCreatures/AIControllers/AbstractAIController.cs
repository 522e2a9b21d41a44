/*
 * Base for creature move selection. Initialize binds the owner, creates an EffectsAPI that uses
 * this controller as its effect source, and resets the move history. AddLastUsedMove fills that
 * history, and subclasses read it through LastSelectedMove and the history helpers inside their
 * GetAttackToUse overrides. The default selection returns the first selectable move, or sometimes
 * a random other move. The nested snapshot copies the history so that Restore can put it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class AbstractAIController: IEffectSource
{
    
#region Attributes

    /// <summary>
    /// Move history with the most recent move on top; only AddLastUsedMove pushes onto it, while
    /// Initialize and snapshot Restore replace it.
    /// </summary>
    [SerializeField] private Stack<AttackInstance> lastUsedMoves = new();

    /// <summary>
    /// Chance of selecting other attack. instead of the first attack in creatureInstance.attackInstances
    /// </summary>
    private float chanceOfSelectingOtherAttack = 0.25f;

    [System.NonSerialized]
    private CreatureInstance creatureInstance;
    
#endregion

#region Properties

    /// <summary>
    /// Null until Initialize runs.
    /// </summary>
    protected EffectsAPI EffectsAPI { get; private set; }
    
    protected CreatureInstance Owner => this.creatureInstance;

    /// <summary>
    /// Builds a new list on each access, in the owner's attack order, keeping only moves whose
    /// CanBeSelected is true.
    /// </summary>
    protected List<AttackInstance> OwnerUsableMoves => this.creatureInstance.AttackInstances.FindAll(x => x.CanBeSelected);
    /// <summary>
    /// Top of the history stack, the most recently pushed move, or null when nothing has been
    /// recorded.
    /// </summary>
    protected AttackInstance LastSelectedMove => this.LastUsedMoves.ElementAtOrDefault(0);

    protected Stack<AttackInstance> LastUsedMoves => this.lastUsedMoves;

    public float ChanceOfSelectingOtherAttack { get => chanceOfSelectingOtherAttack; set => chanceOfSelectingOtherAttack = value; }

    protected int CurrentTurn => System.Convert.ToInt32(this.creatureInstance.CurrentPlayerState.BattleState.TurnCount);
#endregion

#region Public Methods

    /// <summary>
    /// Must run before any selection, since every other member reads the owner or EffectsAPI; it
    /// also discards earlier history.
    /// </summary>
    public void Initialize(CreatureInstance creatureInstance)
    {
        this.creatureInstance = creatureInstance;
        this.EffectsAPI = new EffectsAPI(this);
        lastUsedMoves = new Stack<AttackInstance>();
    }
    

    /// <summary>
    /// Should return the ability/attack to be used by the creature.
    /// </summary>
    public virtual AttackInstance GetAttackToUse(List<AttackInstance> blacklistedMoves = null)
    {
        return GetDefaultAIAttackToUse(blacklistedMoves);
    }

    /// <summary>
    /// Precondition: the owner has at least one attack, because AttackInstances[0] is read here and
    /// in GetChanceOfSelectingOtherAttack.
    /// </summary>
    public AttackInstance GetDefaultAIAttackToUse(List<AttackInstance> blacklistedMoves = null)
    {
        // Only a null argument adds moves flagged BannedFromAISelection; a caller's list is used
        // as given and is modified in place by the RemoveAll calls below.
        if (blacklistedMoves == null)
        {
            blacklistedMoves = new List<AttackInstance>();
            blacklistedMoves.AddRange(Owner.AttackInstances.Where(x => x.AttackData.BannedFromAISelection));
        }
        
        blacklistedMoves.RemoveAll(x => x == null);

        // Example with the default 0.25: a roll of 0.1 tries a random non-first move, while 0.6
        // goes straight to the ordered pick; if the first attack is unselectable the chance
        // becomes 1.
        if (RandomManager.RandomFloat(0, 1) < GetChanceOfSelectingOtherAttack(this.Owner))
        {
            var movesWithoutMainMove = Owner.AttackInstances.Where(x => x != Owner.AttackInstances[0]).ToList();
            
            movesWithoutMainMove.RemoveAll(x => blacklistedMoves.Contains(x));

            if (LastSelectedMove != null && LastSelectedMove.AttackData != null && LastSelectedMove.MoveType == AttackScriptableObject.AttackType.Status)
            {
                // Prevent getting into a status cycle
                movesWithoutMainMove.Remove(LastSelectedMove);
            }

            movesWithoutMainMove.RemoveAll(x => x.CanBeSelected == false);
            // If filtering empties the list, control falls through to the ordered pick instead of
            // returning null.
            if (movesWithoutMainMove.Count > 0)
            {
                return GetRandomMoveInList(movesWithoutMainMove);
            }
        }
        // The first selectable, non-blacklisted move in attack order, or null when every move is
        // excluded.
        var allowedMoves = Owner.AttackInstances.Where(x => x.CanBeSelected).ToList();
        allowedMoves.RemoveAll(x => blacklistedMoves.Contains(x));
        
        if (allowedMoves.Count == 0) return null;

        return allowedMoves[0];
    }

    /// <summary>
    /// The base returns -1; subclasses override it to return a slot index such as 0 or 1.
    /// </summary>
    public virtual int GetPreferredSlot()
    {
        return -1;
    }

    public void AddLastUsedMove(AttackInstance attackInstance)
    {
        lastUsedMoves.Push(attackInstance);
    }
#endregion

#region Private Methods

    private float GetChanceOfSelectingOtherAttack(CreatureInstance creature)
    {
        if (!creature.AttackInstances[0].CanBeSelected)
        {
            return 1;
        }
        return chanceOfSelectingOtherAttack;
    }

    #endregion

#region Protected Methods

    protected AttackInstance GetOwnerMoveByAttackEffect<T>() where T : AbstractAttackEffect
    {
        return OwnerUsableMoves.Find(x => x.AttackEffect is T);
    }
    
    protected AttackInstance GetOwnerMoveByAttackData(AttackScriptableObject attackScriptableObject)
    {
        return OwnerUsableMoves.Find(x => x.AttackData == attackScriptableObject);
    }
    
    /// <summary>
    /// Callers pass only non-empty lists; the index comes from RandomManager.RandomInt with bounds
    /// 0 and Count.
    /// </summary>
    protected AttackInstance GetRandomMoveInList(List<AttackInstance> attackInstances)
    {
        return attackInstances[RandomManager.RandomInt(0, attackInstances.Count)];
    }

    /// <summary>
    /// Position counted from the most recent: 0 if it was the last move, 2 if two moves followed
    /// it, -1 if absent.
    /// </summary>
    protected int GetNumberOfTurnsSinceMoveHasBeenUsed(AttackInstance attackInstance)
    {
        return lastUsedMoves.ToList().FindIndex(x => x == attackInstance);
    }

    /// <summary>
    /// Looks only at the top turns entries, so turns 3 checks the last three recorded moves.
    /// </summary>
    protected bool WasUsedInTheLastTurns(AttackInstance attack, int turns)
    {
        return LastUsedMoves
            .Take(turns)
            .Contains(attack);
    }
#endregion

#region IEffectSource
    /// <summary>
    /// These let EffectsAPI attribute effects to the owner creature and its player state.
    /// </summary>
    PlayerState IEffectSource.GetEffectPlayerState()
    {
        return this.creatureInstance.CurrentPlayerState;
    }

    CreatureInstance IEffectSource.TryGetSourceCreature()
    {
        return this.creatureInstance;
    }

#endregion


#region IControllerImplementations

    /// <summary>
    /// MemberwiseClone is shallow, so the clone shares the history stack and owner with this
    /// instance until Initialize or Restore replaces them.
    /// </summary>
    public virtual AbstractAIController Clone()
    {
        return (AbstractAIController)this.MemberwiseClone();
    }
    
#endregion
    
#region Snapshot

    /// <summary>
    /// Creates a snapshot that allows for time travel effects that revert the game state
    /// </summary>
    public class AIControllerSnapshot
    {
        private Stack<AttackInstance> lastUsedMoves = new();
        
        public AIControllerSnapshot(AbstractAIController aiController)
        {
            // Building a Stack from a Stack enumerates top first and pushes in that order,
            // reversing it; Restore reverses again, so the restored history keeps its original
            // order.
            lastUsedMoves = new Stack<AttackInstance>(aiController.LastUsedMoves);
        }
        
        public void Restore(AbstractAIController aiController)
        {
            aiController.lastUsedMoves = new Stack<AttackInstance>(lastUsedMoves);
        }
    }

#endregion
}
