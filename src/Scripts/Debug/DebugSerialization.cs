/*
 * Round-trips lore pages, diary events and a creature instance through Odin's JSON serializer, and
 * the run's player deck through Odin's binary format. The JSON methods share the editable json
 * field: each save writes text into it and the matching load parses whatever it then holds, so the
 * text can be edited in the inspector between the two. The deck methods write and read a single
 * file whose path Awake sets under the persistent data folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine.Serialization;
using Encoding = System.Text.Encoding;
using Application = UnityEngine.Application;

public class DebugSerialization : MonoBehaviour
{
    [SerializeField]
    CreatureInstance creatureInstance;

    [UnityEngine.TextArea(minLines:8, maxLines:15)]
    public string json;
    
    public LorePageScriptableObject lorePage;
    public LorePageScriptableObject loadedPage;
    
    public DiaryEventScriptableObject diaryEventScriptableObject;
    public DiaryEventScriptableObject loadedDiaryEvent;

    /// <summary>
    /// Returns "NONE" whenever reading the name throws, for example when no creature instance is
    /// set.
    /// </summary>
    public string CreatureName
    {
        get
        {
            try
            {
                return creatureInstance.CreatureName;
            }
            catch
            {
                return "NONE";
            }
        }
    }
    
    /// <summary>
    /// Empty until Awake builds it, so the deck save and load expect Awake to have run first.
    /// </summary>
    private static string path = "";

    private void Awake()
    {
        path = Application.persistentDataPath + "/PlayerDeck.json";
    }

    private void SaveLorePage()
    {
        byte[] data = SerializationUtility.SerializeValue(lorePage, DataFormat.JSON);
        json = Encoding.UTF8.GetString(data);
    }
    
    private void LoadLorePage()
    {
        loadedPage = SerializationUtility.DeserializeValue<LorePageScriptableObject>(Encoding.UTF8.GetBytes(json), DataFormat.JSON);
    }
    
    private void SaveDiaryEvent()
    {
        byte[] data = SerializationUtility.SerializeValue(diaryEventScriptableObject, DataFormat.JSON);
        json = Encoding.UTF8.GetString(data);
    }
    
    private void LoadDiaryEvent()
    {
        loadedDiaryEvent = SerializationUtility.DeserializeValue<DiaryEventScriptableObject>(Encoding.UTF8.GetBytes(json), DataFormat.JSON);
    }

    private void SavePlayerDeck()
    {
        byte[] data = SerializationUtility.SerializeValue(RunManager.Instance.PlayerCreatures, DataFormat.Binary);
        File.WriteAllBytes(path, data);
        // Size is bytes divided by 1000, so 2500 bytes logs as 2.5 Kb.
        float fileSize = data.Length / 1000f;
        Debug.Log($"Saved player deck to {path} ({fileSize} Kb)");
    }
    
    private void LoadPlayerDeck()
    {
        byte[] data = File.ReadAllBytes(path);
        float fileSize = data.Length / 1000f;
        // Replaces the run's whole creature list with the decoded one.
        RunManager.Instance.PlayerCreatures = SerializationUtility.DeserializeValue<List<CreatureInstance>>(data, DataFormat.Binary);
        Debug.Log($"Loaded player deck from {path} ({fileSize} Kb)");
    }

    private void GenerateRandomCreature()
    {
        // Random.Range with int arguments excludes its maximum, so the index runs from 0 to
        // Count-1 over the creature index's values.
        var creature = ConstantsManager.CreatureIndex.objectList.Values.ToArray()[UnityEngine.Random.Range(0, ConstantsManager.CreatureIndex.objectList.Count)];
        creatureInstance = new CreatureInstance(creature);
        Debug.Log("Generated creature " + creature.CreatureName);
    }
    
    private void SaveCreature()
    {
        byte[] data = SerializationUtility.SerializeValue(creatureInstance, DataFormat.JSON);
        json = Encoding.UTF8.GetString(data);
    }
    
    private void LoadCreature()
    {
        // Overwrites the held creature with whatever the json field decodes to.
        creatureInstance = SerializationUtility.DeserializeValue<CreatureInstance>(Encoding.UTF8.GetBytes(json), DataFormat.JSON);
    }
}
