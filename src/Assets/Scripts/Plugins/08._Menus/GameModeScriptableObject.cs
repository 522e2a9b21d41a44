using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "GameMode", menuName = "ScriptableObjects/Game Mode", order = 1)]
public class GameModeScriptableObject : ScriptableObject
{
    public LocalizedString gameModeName;
    public LocalizedString description;
    public int levelUnlock;
    [SerializeField] private GameRules gameRules;
    // Names of the fields of GameRules the player may edit for this mode
    public List<string> editableRules = new List<string>();

    public GameRules GameRules => gameRules;
}
