/*
 * In the editor only, F1 captures a battle state snapshot and F2 writes the last captured one back
 * through the same restore path undo uses; F2 does nothing before the first F1.
 */
using UnityEngine;

public class DebugSnapshots : MonoBehaviour
{
    private BattleManager battleManager;
    private BattleState.BattleStateSnapshot snapshot;
    
    private void Start()
    {
        battleManager = FindFirstObjectByType<BattleManager>();
    }

    private void Update()
    {
        if (!Application.isEditor)
        {
            return;
        }
        if (Input.GetKeyDown(KeyCode.F1))
        {
            snapshot = new BattleState.BattleStateSnapshot(battleManager.BattleState);
            Debug.Log("Created snapshot");
        }
        
        if (Input.GetKeyDown(KeyCode.F2) && snapshot != null)
        {
            UndoLastTurnDecision.RestoreSnapshot(battleManager.BattleState, snapshot);
            Debug.Log("Restored snapshot");
        }
    }
}
