using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "DemoConfig", menuName = "ScriptableObjects/Misc/Demo Config", order = 1)]
public class DemoConfigScriptableObject : ScriptableObject
{
    [SerializeField] private bool isDemoVersion;
    [SerializeField] private List<BossDataScriptableObject> demoBannedBosses = new List<BossDataScriptableObject>();
    [SerializeField] private List<int> blockedDifficultyLevels = new List<int>();

    public bool IsDemoVersion => isDemoVersion;
    public List<BossDataScriptableObject> DemoBannedBosses => demoBannedBosses;
    public List<int> BlockedDifficultyLevels => blockedDifficultyLevels;
}
