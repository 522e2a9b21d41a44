/*
 * Runs the encounter map as a scene singleton: Awake publishes the instance, and Start seeds a
 * SeededNumberGenerator from mapSeed and builds encounter buttons for the current battle number.
 * The arrow keys step that number and rebuild the buttons. GenerateNextEncounters builds for the
 * following number without storing it. SaveMap writes the battle number, seed and generation count
 * through SaveManager, and LoadMap reads them back and rebuilds the generator and the buttons.
 */
using System;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class MapManager : MonoBehaviour
{
    public EncountersScriptableObject encounters;
    public BattleConfigScriptableObject battleConfig;
    public static MapManager Instance { get; private set; }
    [SerializeField] private TMPro.TextMeshProUGUI currentEncounterDisplay;
    [SerializeField] private RectTransform battleButtonsParent;
    [SerializeField] private GameObject battleButtonPrefab;
    public int numberOfBattlesToChooseFrom = 3;
    /// <summary>
    /// Each instance starts with a fresh random GUID string as its seed, which InitializeSeed or
    /// LoadMap can replace.
    /// </summary>
    string mapSeed = Guid.NewGuid().ToString();
    private int currentBattleNumber;
    private int currentNumberOfGenerations = 0;
    /// <summary>
    /// Start replaces this through InitializeSeed, which builds the generator again from mapSeed.
    /// </summary>
    SeededNumberGenerator seededNumberGenerator = new SeededNumberGenerator(null);

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        InitializeSeed(mapSeed);
        GenerateEncounterButtons(currentBattleNumber);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            currentBattleNumber++;
            GenerateEncounterButtons(currentBattleNumber);
        }

        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            // There is no lower bound here, so repeated presses can take the battle number below
            // zero.
            currentBattleNumber--;
            GenerateEncounterButtons(currentBattleNumber);
        }
    }
    void InitializeSeed(string seed, int numberOfGenerations = 0)
    {
        mapSeed = seed;
        this.currentNumberOfGenerations = numberOfGenerations;
        seededNumberGenerator = new SeededNumberGenerator(mapSeed);
        // Applies the generation count after construction, so LoadMap can pass the saved count to
        // a generator built from the saved seed.
        seededNumberGenerator.SetNumberOfGenerations(currentNumberOfGenerations);
    }

    public void GenerateNextEncounters()
    {
        GenerateEncounterButtons(currentBattleNumber + 1);
    }

     void GenerateEncounterButtons(int battleNumber)
     {
         
     }

     void ClearButtons()
     {
         // Starting at index 1 keeps the first child under the parent. Destroy takes effect at the
         // end of the frame, so childCount stays fixed during the loop.
         for (int i = 1; i < battleButtonsParent.childCount; i++)
         {
             Destroy(battleButtonsParent.GetChild(i).gameObject);
         }
     }

     void SpawnButton(string encounterName, Action onClick)
     {
         var button = Instantiate(battleButtonPrefab, battleButtonsParent);
         button.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = encounterName;
         button.GetComponentInChildren<Button>().onClick.AddListener(() => { onClick(); });
         button.SetActive(true);
     }

    void SaveMap()
    {
        SaveManager.SetValue("currentBattleNumber", currentBattleNumber);
        SaveManager.SetValue("mapSeed", mapSeed);
        SaveManager.SetValue("mapSeedNumberOfGenerations", currentNumberOfGenerations);
    }

    void LoadMap()
    {
        // Each value is read in its own try block, so a failure on one falls back to its default
        // without discarding the others.
        try
        {
            currentBattleNumber = SaveManager.GetValue("currentBattleNumber", 0);
        }
        catch (Exception e)
        {
            currentBattleNumber = 0;
        }

        try
        {
            mapSeed = SaveManager.GetValue("mapSeed", Guid.NewGuid().ToString());
        }
        catch (Exception e)
        {
            mapSeed = Guid.NewGuid().ToString();
        }

        int seedNumber = 0;
        try
        {
            seedNumber = SaveManager.GetValue("mapSeedNumberOfGenerations", 0);
        }
        catch (Exception e)
        {
            seedNumber = 0;
        }

        InitializeSeed(mapSeed, seedNumber);
        GenerateEncounterButtons(currentBattleNumber);
    }
}
