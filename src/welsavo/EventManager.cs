/*
 * Displays an event's title, description, illustration and one button per choice. It then clones
 * the event's effect template and initialises it, so each button click reaches that effect's
 * OnSelectOption with the choice and its index. Spawned buttons are tracked by index, so effects
 * can replace the whole list or remove single choices. Pressing Space reloads debugEvent.
 */
using Cysharp.Threading.Tasks;
using DisplayScripts;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class EventManager : MonoBehaviour
{
    public static EventManager Instance;

    public Image illustration;
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI descriptionText;
    public CardSelectionMenu cardSelectionMenu;
    public GameObject choicePrefab;
    public Transform choiceContainer;
    public EventScriptableObject debugEvent;

    private EventScriptableObject currentEvent;
    private Dictionary<int, GameObject> spawnedChoices = new Dictionary<int, GameObject>();

    public AbstractEventEffect loadedEventEffect;

    private void Awake()
    {
        Instance = this;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            LoadEvent(debugEvent);
        }
    }

    public async void LoadEvent(EventScriptableObject eventToDisplay)
    {
        titleText.text = eventToDisplay.Title;

        SetEventDescription(eventToDisplay.Description);

        illustration.sprite = eventToDisplay.illustration;

        ClearSpawnedChoices();
        foreach (var choice in eventToDisplay.choices)
        {
            // If the same choice appears twice, IndexOf gives both copies the first index, and
            // spawnedChoices.Add throws on the repeated key.
            SpawnChoice(choice, eventToDisplay.choices.IndexOf(choice));
        }

        // The container's layout is rebuilt after the end-of-frame wait, once the new choice
        // objects exist.
        await UniTask.WaitForEndOfFrame();
        LayoutRebuilder.ForceRebuildLayoutImmediate(choiceContainer.GetComponent<RectTransform>());

        currentEvent=eventToDisplay;
        // Each showing gets its own effect object. MemberwiseClone is shallow, so reference fields
        // are still shared with the asset's template.
        loadedEventEffect = eventToDisplay.eventEffect.Clone();
        loadedEventEffect.InitializeEventEffect(eventToDisplay);
    }

    public void SetEventDescription(string description)
    {
        descriptionText.text = description;
    }

    public void SetEventChoices(List<EventScriptableObject.EventChoice> choices)
    {
        ClearSpawnedChoices();
      
        foreach (var choice in choices)
        {
            SpawnChoice(choice, choices.IndexOf(choice));
        }
    }

    public void RemoveChoice(int choiceIndex)
    {
        // Throws KeyNotFoundException for an index never spawned or already removed. The remaining
        // choices keep their original indices.
        Destroy(spawnedChoices[choiceIndex]);
        spawnedChoices.Remove(choiceIndex);
    }

    private void ClearSpawnedChoices()
    {
        foreach (KeyValuePair<int, GameObject> choice in spawnedChoices)
        {
            Destroy(choice.Value);
        }
        spawnedChoices.Clear();
    }

    private void SpawnChoice(EventScriptableObject.EventChoice choice, int index)
    {
        var spawnedChoice = Instantiate(choicePrefab, choiceContainer);
        // An empty Description gives just the title and a newline. Otherwise the description goes
        // on a second line in brackets at 80% size; for example, Rest and heal give
        // "Rest\n<size=80%>(heal)".
        var descriptionFont = choice.Description == "" ? "" : "<size=80%>(" + choice.Description + ")";
        var description = choice.Title + "\n" + descriptionFont;
        spawnedChoice.GetComponentInChildren<TextMeshProUGUI>().text = description;
        // The listener captures choice and index but reads loadedEventEffect at click time, so it
        // goes to whichever effect is loaded then.
        spawnedChoice.GetComponentInChildren<Button>().onClick.AddListener(() =>
        {

            if (loadedEventEffect != null)
            {
                loadedEventEffect.OnSelectOption(choice, index);
            }
            else
            {
                Debug.LogError("No event effect loaded");
            }
           
        });
        spawnedChoice.SetActive(true);
        spawnedChoices.Add(index, spawnedChoice);

    }

}
