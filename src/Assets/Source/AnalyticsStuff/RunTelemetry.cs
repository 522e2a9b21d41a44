/*
 * Records each run to disk and posts it to a telemetry server. SaveRunData gathers live state
 * through GenerateRunData, serializes it to JSON with Sirenix SerializationUtility and writes it
 * under the persistent data path. It then starts the upload without awaiting it. Both methods are
 * async void, so callers cannot await them and every failure ends only as a logged error. A null
 * record from GenerateRunData stops the save before anything is written or sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sirenix.Serialization;
using Steamworks;
using Udar.SceneManager;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public static class RunTelemetry
{
    private const string folderName = "RunData";
    private const string serverUrl = "telemetry.example/data";

    /// <summary>
    /// Everything before the first await runs synchronously on the caller, so the snapshot reflects
    /// game state at the moment of the call.
    /// </summary>
    public static async void SaveRunData(bool win)
    {
        try
        {
            RunData runData = GenerateRunData(win);
            if (runData == null)
            {
                Debug.LogError("Error saving run data: runData is null");
                return;
            }

            // Serialize
            byte[] serializedData = SerializationUtility.SerializeValue(runData, DataFormat.JSON);

            // Create folder if it doesn't exist
            if (!Directory.Exists(GetRunsFolder()))
            {
                Directory.CreateDirectory(GetRunsFolder());
            }

            // Save
            await File.WriteAllBytesAsync(GetRunSavePath(), serializedData);
            
            // Send to server
            SendRunDataToServer(runData);
        }
        catch (Exception e)
        {
            Debug.LogError("Error saving run data: " + e.Message);
        }
    }

    private async static void SendRunDataToServer(RunData runData)
    {
        try
        {
            // Serializes again instead of reusing the saved bytes, so a change to runData after
            // the file write would make the disk and server copies differ.
            var serializedData = SerializationUtility.SerializeValue(runData, DataFormat.JSON);
            long responseCode = 0;
            string text = "";


            // The request is disposed at the end of the using block, so the response code and body
            // are copied out first for the log line after it.
            using (var webRequest = new UnityWebRequest(serverUrl, UnityWebRequest.kHttpVerbPOST))
            {
                webRequest.uploadHandler = new UploadHandlerRaw(serializedData);
                webRequest.downloadHandler = new DownloadHandlerBuffer();

                webRequest.SetRequestHeader("accept", "application/json");
                webRequest.SetRequestHeader("Content-Type", "application/json");

                // Send the request
                await webRequest.SendWebRequest();
                responseCode = webRequest.responseCode;
                text = webRequest.downloadHandler.text;
            }
            Debug.Log($"Sent run data response code: {responseCode} {text}");
        }
        catch (Exception e)
        {
            Debug.LogError("Error sending run data to server: " + e.Message);
        }

    }

    private static string GetRunsFolder()
    {
        return Application.persistentDataPath + "/" + folderName;
    }

    private static string GetRunSavePath()
    {
        // The name is the folder name plus a local timestamp to the second, as RunData +
        // yyyy-MM-dd-HH-mm-ss + .json. Two saves in the same second share one path, and the later
        // write replaces the file.
        string fileName = folderName + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".json";
        string path = GetRunsFolder() + "/" + fileName;
        return path;
    }

    private static RunData GenerateRunData(bool win)
    {
        try
        {
            List<CreatureInstance> allCreatures = new();
            // Living and dead creatures are merged into one list, which RunData records as
            // finalDeck.
            allCreatures.AddRange(RunManager.Instance.PlayerCreatures);
            allCreatures.AddRange(RunManager.Instance.PlayerDeadCreatures);

            List<ItemInstance> allItems = new();
            allItems.AddRange(RunManager.Instance.PlayerItems);;

            var currentEventIndex = DiaryProgressionManager.Instance.currentEventIndex;
            var encounterNumber = DiaryProgressionManager.Instance.LatestEncounterNumber;
            var numberOfUndosUsed = SaveManager.GetValue("NumberOfUndosUsedThisRun", 0);
            // SelectedBoss and CurrentGameMode must be set; a null here throws, is logged, and
            // makes this method return null.
            var selectedBoss = BossSelectionMenu.SelectedBoss.name;
            var gameMode = GameModeManager.CurrentGameMode.name;

            return new RunData(
                win,
                allCreatures,
                allItems,
                RunDurationManager.GetRunDuration(),
                currentEventIndex,
                encounterNumber,
                DifficultyConfig.currentDifficultyIndex,
                numberOfUndosUsed,
                DiaryProgressionManager.Instance.encounterDecisionsThatWereMade,
                RunManager.Instance.selectedStarter,
                RunManager.Instance.selectedRat,
                selectedBoss,
                gameMode
            );
        }
        catch (Exception e)
        {
            Debug.LogError("Error generating run data: " + e.Message);
            return null;
        }
    }
}
