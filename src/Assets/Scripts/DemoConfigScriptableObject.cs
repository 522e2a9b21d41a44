using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "DemoConfig", menuName = "ScriptableObjects/Misc/Demo Config", order = 1)]
public class DemoConfigScriptableObject : ScriptableObject
{
    // The full game is a purchase: a build is the demo unless its config says otherwise
    [SerializeField] private bool isDemoVersion = true;
    [SerializeField] private List<BossDataScriptableObject> demoBannedBosses = new List<BossDataScriptableObject>();
    [SerializeField] private List<int> blockedDifficultyLevels = new List<int>();

    public bool IsDemoVersion => isDemoVersion;
    public List<BossDataScriptableObject> DemoBannedBosses => demoBannedBosses;
    public List<int> BlockedDifficultyLevels => blockedDifficultyLevels;
}
