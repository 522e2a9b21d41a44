// The start: does Unity's part for the title scene and holds no game logic. It sets persistentDataPath, runs the
// game's [RuntimeInitializeOnLoadMethod] methods, creates the title scene's start objects from the game's classes
// the way a scene load would (serialized fields set, then Awake and OnEnable), and runs the frame loop until
// Application.Quit or the end of standard input. Each line read is a key name (a KeyCode) pressed for one frame.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    const int TitleSceneIndex = 0, MapSceneIndex = 1;

    public static int Main(string[] args)
    {
        int dataOption = Array.IndexOf(args, "--data");
        if (dataOption >= 0 && dataOption + 1 < args.Length)
            Application.SetPersistentDataPath(Path.GetFullPath(args[dataOption + 1]));
        Directory.CreateDirectory(Application.persistentDataPath);
        Console.WriteLine($"persistentDataPath: {Application.persistentDataPath}");

        SceneManager.SetSceneName(TitleSceneIndex, "Title");
        SceneManager.SetSceneName(MapSceneIndex, "Map");
        RunInitializeMethods(RuntimeInitializeLoadType.BeforeSceneLoad);
        CreateTitleScene();
        RunInitializeMethods(RuntimeInitializeLoadType.AfterSceneLoad);

        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;)
                lines.Add(line.Trim());
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        while (!Application.QuitRequested && !lines.IsCompleted)
        {
            if (lines.TryTake(out string key) && key.Length > 0)
            {
                if (Enum.TryParse(key, true, out KeyCode code))
                    Input.PressForOneFrame(code);
                else
                    Console.Error.WriteLine($"Unknown key: {key}");
            }
            float deltaTime = (float)clock.Elapsed.TotalSeconds;
            clock.Restart();
            PlayerLoop.RunFrame(Math.Clamp(deltaTime, 1f / 240f, 0.1f));
            Thread.Sleep(15);
        }
        Console.WriteLine(Application.QuitRequested ? "Quit" : "End of input");
        return 0;
    }

    static void RunInitializeMethods(RuntimeInitializeLoadType when)
    {
        foreach (MethodInfo method in typeof(TitleScreen).Assembly.GetTypes()
                     .SelectMany(type => type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
        {
            var attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
            if (attribute != null && attribute.loadType == when)
                method.Invoke(null, null);
        }
    }

    // The title scene's objects that TitleScreen needs to start. The assets the first commit lacks (the battle config,
    // the fade prefab, the sounds, the demo config, the default game mode) are blank placeholders.
    static void CreateTitleScene()
    {
        var config = ScriptableObject.CreateInstance<BattleConfigScriptableObject>();
        var fadePrefab = new GameObject("Fade", typeof(RectTransform));
        new GameObject("Overlay", typeof(RectTransform), typeof(Image)).transform.SetParent(fadePrefab.transform);
        fadePrefab.SetActive(false);
        config.fadePrefab = fadePrefab;
        config.soundsHolder = ScriptableObject.CreateInstance<SoundsHolderScriptableObject>();
        config.demoConfig = ScriptableObject.CreateInstance<DemoConfigScriptableObject>();
        config.gameModeIndex = ScriptableObject.CreateInstance<GameModeIndex>();
        config.gameModeIndex.defaultGameMode = ScriptableObject.CreateInstance<GameModeScriptableObject>();
        config.gameModeIndex.defaultGameMode.name = "Vanilla";
        Spawn<ConstantsManager>("Constants", ("battleConfig", config));
        Spawn<SaveManager>("SaveManager");
        Spawn<LocalesLoader>("LocalesLoader");
        Spawn<AchievementsManager>("AchievementsManager");

        var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
        GameObject newGame = SpawnButton("New Game", canvas, 0), continueGame = SpawnButton("Continue", canvas, 1),
            gameMode = SpawnButton("Game Mode", canvas, 2);
        var eventSystem = new GameObject("EventSystem");
        eventSystem.SetActive(false);
        eventSystem.AddComponent<EventSystem>().firstSelectedGameObject = newGame;
        eventSystem.AddComponent<InputSystemUIInputModule>();
        eventSystem.AddComponent<InputManager>();
        eventSystem.SetActive(true);

        var mapScene = new Udar.SceneManager.SceneField();
        JsonUtility.FromJsonOverwrite($"{{\"_buildIndex\":{MapSceneIndex}}}", mapScene);
        var titleScreen = Spawn<TitleScreen>("TitleScreen", ("mapScene", mapScene),
            ("newGameButton", newGame.GetComponent<BetterButton>()), ("gameModeButton", gameMode.GetComponent<BetterButton>()),
            ("continueButton", continueGame.GetComponent<ButtonAppearanceManager>()));
        newGame.GetComponent<BetterButton>().onClick.AddListener(titleScreen.NewGame);
        continueGame.GetComponent<BetterButton>().onClick.AddListener(titleScreen.ContinueGame);
    }

    // The buttons stand one under the other, in the order they are made, so that Up and Down move between them
    static GameObject SpawnButton(string label, GameObject parent, int row)
    {
        var button = new GameObject(label, typeof(RectTransform), typeof(Image), typeof(BetterButton), typeof(ButtonAppearanceManager));
        button.transform.SetParent(parent.transform);
        button.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -100f * row);
        var text = new GameObject("Text", typeof(RectTransform), typeof(TMPro.TextMeshProUGUI));
        text.transform.SetParent(button.transform);
        text.GetComponent<TMPro.TextMeshProUGUI>().text = label;
        return button;
    }

    // Like a scene load: the serialized fields are set before Awake and OnEnable run
    static T Spawn<T>(string name, params (string field, object value)[] fields) where T : MonoBehaviour
    {
        var gameObject = new GameObject(name);
        gameObject.SetActive(false);
        T component = gameObject.AddComponent<T>();
        foreach (var (field, value) in fields)
            typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(component, value);
        gameObject.SetActive(true);
        return component;
    }
}
