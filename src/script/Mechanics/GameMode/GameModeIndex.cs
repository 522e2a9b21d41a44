/*
 * Index of game mode assets that lists the designated default before the rest.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "GameModeIndex", menuName = "ScriptableObjects/Indexes/Game Mode Index")]
public class GameModeIndex : AbstractIndex<GameModeScriptableObject>
{
    public GameModeScriptableObject defaultGameMode;

    // The default game mode first, then the others in index order
    public List<GameModeScriptableObject> GetAllGameModes()
    {
        // An unset default puts null at the front.
        List<GameModeScriptableObject> gameModes = new List<GameModeScriptableObject> { defaultGameMode };
        // Skipping the default keeps it from appearing twice.
        gameModes.AddRange(objectList.Values.Where(gameMode => gameMode != defaultGameMode));
        return gameModes;
    }
}
