using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class EnemyAI : MonoBehaviour
{
    [SerializeField]
    private BattleManager battleManager;
    public bool disableMoveSelection;
    public bool disableEnemyEndTurn;
    public bool disableEnemyCardPlacement;

    public static bool SelectMovesForPlayer1 => GameModeManager.CurrentRules.aiControlsPlayerAttacks;

    void Awake()
    {
        battleManager.OnBattleStartedAsync += OnBattleStarted;
        battleManager.OnFinishTurn += SelectMovesForAllEnemies;
        battleManager.OnPlaceCreature += OnPlacedCreature;
        battleManager.OnEnemyTriesToPlaceCardToBoard += MoveCreaturesToTheDesiredPositionIfNotInMiddleOfTurn;
        // when a move is removed from a creature, we have to select a new move if we had the removed move selected
        // this is because we want to keep the selected moves of the creatures, and if a move is removed, we have to select a new one
        battleManager.OnMoveRemovedFromCreature += SelectOtherMoveIfRemovedMoveWasSelected;
    }

    public void Update()
    {
        // if N is pressed, end turn
        // if in editor
        if (Application.isEditor && Input.GetKeyDown(KeyCode.N))
        {
            DecisionManager.Instance.RequestEndTurn(false);
        }
    }
    
    private async void MoveCreaturesToTheDesiredPositionIfNotInMiddleOfTurn()
    {
        if (battleManager.BattleState.BattleManager.IsTurnInProgress) return;
        await MoveCreaturesToDesiredPosition();
    }

    private async Task MoveCreaturesToDesiredPosition()
    {
        var enemyCreatures = new Dictionary<int, CreatureInstance>(battleManager.BattleState.Player2State.BoardCreatures);
        var creaturesWithPreferredPositions = new List<(CreatureInstance creature, int currentPos, int preferredPos)>();

        // get the preferred positions of all the creatures
        foreach (var (key, creature) in enemyCreatures)
        {
            var preferredPos = creature.AIController.GetPreferredSlot();
            creaturesWithPreferredPositions.Add((creature, key, preferredPos));
        }

        // sort the creatures by their preferred positions (lowest preferred position first)
        creaturesWithPreferredPositions.Sort((a, b) => 
        {
            // creatures with no preference go last
            if (a.preferredPos == -1 && b.preferredPos != -1) return 1;
            if (a.preferredPos != -1 && b.preferredPos == -1) return -1;
            if (a.preferredPos == -1 && b.preferredPos == -1) return a.currentPos.CompareTo(b.currentPos); // First in, first served
            
            // if preferred positions are the same, prioritize by current position (first in, first served)
            if (a.preferredPos == b.preferredPos) return a.currentPos.CompareTo(b.currentPos);
            
            return a.preferredPos.CompareTo(b.preferredPos);
        });

        // reassign positions
        var finalPositions = new Dictionary<int, CreatureInstance>();
        var takenSlots = new HashSet<int>();

        foreach (var (creature, currentPos, preferredPos) in creaturesWithPreferredPositions)
        {
            int targetPos;
            
            // if the creature has no preference, find the first available slot
            if (preferredPos == -1)
            {
                targetPos = GetFirstAvailableSlot(takenSlots);
            }
            else
            {
                // try preferred position first if it's available
                if (!takenSlots.Contains(preferredPos) && preferredPos >= 0 && preferredPos < battleManager.BattleState.NumberOfSlots)
                {
                    targetPos = preferredPos;
                }
                else
                {
                    // find closest available slot
                    targetPos = FindClosestAvailableSlot(preferredPos, takenSlots);
                }
            }
            
            // assign the position
            if (targetPos >= 0 && targetPos < battleManager.BattleState.NumberOfSlots)
            {
                finalPositions[targetPos] = creature;
                takenSlots.Add(targetPos);
            }
        }

        // move creatures to their final positions
        foreach (var (targetPos, creature) in finalPositions)
        {
            var currentPos = enemyCreatures.FirstOrDefault(kvp => kvp.Value == creature).Key;
            if (currentPos != targetPos)
            {
                DecisionManager.Instance.RequestCardMove(creature, targetPos);
                await UniTask.Delay(100); // prevent two connections from being done at the same time
            }
        }
    }
    
    private int GetFirstAvailableSlot(HashSet<int> takenSlots)
    {
        for (int i = 0; i < battleManager.BattleState.NumberOfSlots; i++)
        {
            if (!takenSlots.Contains(i))
            {
                return i;
            }
        }
        return -1; // no available slots (shouldn't happen)
    }

    private int FindClosestAvailableSlot(int preferredSlot, HashSet<int> takenSlots)
    {
        // try adjacent slots
        for (int distance = 1; distance < battleManager.BattleState.NumberOfSlots; distance++)
        {
            // check right side first
            int rightSlot = preferredSlot + distance;
            if (rightSlot < battleManager.BattleState.NumberOfSlots && !takenSlots.Contains(rightSlot))
            {
                return rightSlot;
            }
            
            // check left side
            int leftSlot = preferredSlot - distance;
            if (leftSlot >= 0 && !takenSlots.Contains(leftSlot))
            {
                return leftSlot;
            }
        }
        
        return -1; // no available slots (shouldn't happen)
    }

    public async void SelectMovesForAllEnemies()
    {
        if(!enabled) return;
        foreach (var (key, creature) in battleManager.BattleState.Player2State.BoardCreatures)
        {
            try
            {
                SelectAttackForCreature(creature);
            }
            catch (System.Exception e)
            {
                Debug.LogError($"Error selecting attack for creature {creature.CardName}: {e}");
            }
        }
        
        if(SelectMovesForPlayer1)
        {
            SelectMovesForPlayer1Creatures();
        }
        await MoveCreaturesToDesiredPosition();
        if (!disableEnemyEndTurn)
        {
            DecisionManager.Instance.RequestEndTurn(false);
        }
    }
    
    private void SelectMovesForPlayer1Creatures()
    {
        foreach (var (key, creature) in battleManager.BattleState.Player1State.BoardCreatures)
        {
            try
            {
                SelectAttackForCreature(creature);
            }
            catch (System.Exception e)
            {
                Debug.LogError($"Error selecting move for player1 creature {creature.CardName}: {e}");
            }
        }
    }

    private void OnPlacedCreature(CreatureInstance creature)
    {
        if(battleManager.IsTurnInProgress) return;
        SelectAttackForCreature(creature);
    }

    public void SelectAttackForCreature(CreatureInstance creature)
    {
        if(!IsAllowedToSelectAttack(creature)) return;
        var attackToUse = GetAttackFromCreature(creature);
        if (attackToUse == null) return;
        ForceSelectAttackForCreature(creature, attackToUse);
    }
    
    public bool IsAllowedToSelectAttack(CreatureInstance creature)
    {
        if (!SelectMovesForPlayer1
            && creature.CurrentPlayerState != null 
            && creature.CurrentPlayerState != battleManager.BattleState.Player2State)
            return false; // only select attacks for player2 creatures

        if (creature.CurrentPlayerState.PendingAttacks.Any(x => x.Owner == creature))
            return false; // the creature already has a move selected.
        
        if(creature.AttackInstances.Count == 0)
            return false; // the creature has no moves.
        
        if(disableMoveSelection)
            return false;
        
        return true;
    }

    public void ForceSelectAttackForCreature(CreatureInstance creature, AttackInstance attack)
    {
        ForceUnselectCurrentMove(creature);
        
        if(creature.AttackInstances.Count == 0) return;
        if (attack == null) return;
        
        DecisionManager.Instance.RequestAttack(creature, attack);
        
        try
        {
            creature.AIController.AddLastUsedMove(attack);
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Error setting last selected attack for {creature.CardName}: {e}");
        }
    }

    public void ForceUnselectCurrentMove(CreatureInstance creature)
    {
        if (creature.CurrentPlayerState.PendingAttacks.Any(x => x.Owner == creature))
        {
            SelectAttackDecision.UnselectAttack(battleManager.BattleState, creature.CurrentPlayerState.PendingAttacks.First(x => x.Owner == creature));
        }
    }
    
    private AttackInstance GetAttackFromCreature(CreatureInstance creature)
    {
        if (!creature.IsPlayer2Creature && creature.AIController != null)
        {
            creature.AIController.ChanceOfSelectingOtherAttack = 0.45f;
        }

        AttackInstance attackToUse = null;
        try
        {
            attackToUse = creature.AIController?.GetAttackToUse();
        }
        catch (System.Exception e)
        {
            Debug.LogError($"ERROR: Couldn't decide a move to use for {creature.CreatureName}: {e} {e.StackTrace}");
        }
        if(attackToUse == null && creature.AIController is not StandardAIController)
        {
            Debug.LogWarning($"Couldn't decide a move to use for {creature.CreatureName}, using fallback AI...");
            attackToUse = creature.AIController?.GetDefaultAIAttackToUse();
        }

        return attackToUse;
    }
    
    private async void SelectOtherMoveIfRemovedMoveWasSelected(CreatureInstance creature, AttackInstance removedMove)
    {
        // if another move is selected, we don't have to select a new move
        if (creature.CurrentPlayerState.PendingAttacks.Any(x => x.Owner == creature && x != removedMove))
            return;
        
        // wait a moment before selecting a new move, so the removal animation has time to play
        await UniTask.Delay(200);
        SelectAttackForCreature(creature);
    }
    
    private async Task OnBattleStarted()
    {
        if (!disableEnemyCardPlacement)
        {
            // place the enemy cards on the board
            await battleManager.EnemyPlaceCardsToBoard();
        }
        // select moves for the enemy
        SelectMovesForAllEnemies();
    }
}
