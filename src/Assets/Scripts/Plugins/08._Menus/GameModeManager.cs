// The game mode of the current run and the rules it plays with (the default game mode until one is chosen)
public static class GameModeManager
{
    private static GameModeScriptableObject currentGameMode;
    private static GameRules currentRules;

    public static GameModeScriptableObject VanillaGameMode => ConstantsManager.GameModeIndex.defaultGameMode;
    public static bool IsCurrentGameModeVanilla => CurrentGameMode == VanillaGameMode;

    public static GameModeScriptableObject CurrentGameMode
    {
        get => currentGameMode != null ? currentGameMode : VanillaGameMode;
        set => currentGameMode = value;
    }

    public static GameRules CurrentRules
    {
        get => currentRules ??= CurrentGameMode.GameRules.Clone();
        set => currentRules = value;
    }
}
