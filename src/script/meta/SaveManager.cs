/*
 * Holds two key/value SaveData stores, one for the current run (dive.dat) and one global
 * (global.dat), behind static accessors that all go through a single instance. Loading reads each
 * file with Odin binary deserialization and puts an empty store in place of any missing or
 * unreadable file before raising OnAfterLoad. Saving raises OnBeforeSave, stamps the game version,
 * writes the files, then copies them into a timestamped backup folder and prunes old date folders.
 * A separate backup copy of the global save, used around an "unlock all" action, can be written,
 * restored or deleted.
 */
using UnityEngine;
using System.Collections.Generic;
using Sirenix.Serialization;
using System.IO;
using System.Threading.Tasks;
using System.Globalization;
using System.Linq;
using System;

public class SaveManager : MonoBehaviour
{
	/// <summary>
	/// These file names serve both for the live saves and for the copies inside each backup folder.
	/// </summary>
	private static string diveSaveFileName = "dive.dat";
	private static string globalSaveFileName = "global.dat";
	[SerializeField] private SaveData runSaveData;
	[SerializeField] private SaveData globalSaveData;
	/// <summary>
	/// Set in Awake; the static members dereference it without a check, so they must not run before
	/// a SaveManager has awoken.
	/// </summary>
	static SaveManager Instance { get; set; }
	public static event Action OnBeforeSave;
	public static event Action OnAfterLoad;
	public static bool IsTutorialCompleted => GetGlobalValue("TutorialCompleted", false);

	private void Awake()
	{
		// A second SaveManager destroys only its own component, not its GameObject, and leaves the
		// first instance in place.
		if (Instance != null && Instance != this)
		{
			Destroy(this);
			return;
		}
		Instance = this;
	}

	private void Start()
	{
		LoadPreferences();
	}

	/// <summary>
	/// The three named injectors load first, then every AbstractSelectorInjector in the scene,
	/// including inactive ones.
	/// </summary>
	private void LoadPreferences()
	{
		ResolutionSelectorInjector.LoadPreference();
		WindowModeSelectorInjector.LoadPreference();
		LanguageSelectorInjector.LoadPreference();
		var saveableSelectorInjectors = FindObjectsByType<AbstractSelectorInjector>(FindObjectsInactive.Include, FindObjectsSortMode.None);
		foreach (var selectorInjector in saveableSelectorInjectors)
		{
			selectorInjector.LoadPreference();
		}
	}

	public static void SetValue<T>(string key, T value)
	{
		Instance.runSaveData.Set(key, value);
	}

	public static void SetGlobalValue<T>(string key, T value)
	{
		Instance.globalSaveData.Set(key, value);
	}

	/// <summary>
	/// Any exception from SaveData.Get, whatever its cause, is swallowed and the caller's default
	/// is returned.
	/// </summary>
	public static T GetValue<T>(string key, T defaultValue)
	{
		try
		{
			return Instance.runSaveData.Get<T>(key);
		}
		catch
		{
			return defaultValue;
		}
	}

	public static T GetGlobalValue<T>(string key, T defaultValue)
	{
		try
		{
			return Instance.globalSaveData.Get<T>(key);
		}
		catch
		{
			return defaultValue;
		}
	}

	/// <summary>
	/// Order is event, run file, global file, backup. A throwing OnBeforeSave handler is logged so
	/// saving still proceeds, and WriteToDisk logs its own failures, so the backup runs even if a
	/// write failed.
	/// </summary>
	public static async Task SaveToDisk()
	{
		// Fire the event before saving, allowing other systems to flush values
		try
		{
			OnBeforeSave?.Invoke();
		}
		catch (Exception e)
		{
			Debug.LogError($"Failed to run OnBeforeSave {e} {e.StackTrace}");
		}
		await WriteToDisk(Instance.runSaveData, GetSavePath());
		await WriteToDisk(Instance.globalSaveData, GetGlobalSavePath());
		try
		{
			await CreateBackupIfNeeded();
		}
		catch (Exception e)
		{
			Debug.LogError($"Failed to backup save data: {e} {e.StackTrace}");
		}
	}

	public static async Task SaveGlobalDataToDisk()
	{
		// Fire the event before saving, allowing other systems to flush values
		try
		{
			OnBeforeSave?.Invoke();
		}
		catch (Exception e)
		{
			Debug.LogError($"Failed to run OnBeforeSave {e} {e.StackTrace}");
		}

		await WriteToDisk(Instance.globalSaveData, GetGlobalSavePath());
		try
		{
			await CreateBackupIfNeeded();
		}
		catch (Exception e)
		{
			Debug.LogError($"Failed to backup save data: {e} {e.StackTrace}");
		}
	}

	public static async Task BackupUnlockAllGlobalSave()
	{
		// The check looks at the file on disk, but the backup is written from the in-memory global
		// store.
		if (HasGlobalSave())
		{
			var backupPath = GetBackupGlobalSavePath();
			await WriteToDisk(Instance.globalSaveData, backupPath);
			Debug.Log($"Backup created at {backupPath}");
		}
		else
		{
			Debug.LogWarning("No global save found to backup.");
		}
	}

	public static async Task RestoreUnlockAllGlobalSaveFromBackup()
	{
		var backupPath = GetBackupGlobalSavePath();
		if (File.Exists(backupPath))
		{
			var backupData = await GetSaveDataFromDisk(backupPath);
			Instance.globalSaveData = backupData;
			await WriteToDisk(backupData, GetGlobalSavePath());
			Debug.Log($"Restored global save from backup at {backupPath}");
		}
		else
		{
			// Only the in-memory store is reset here; global.dat on disk is unchanged until the
			// next save.
			Debug.LogWarning("No backup found to restore. Creating a new save instead...");
			Instance.globalSaveData = new SaveData();
		}
	}

	private static async Task WriteToDisk(SaveData saveData, string path)
	{
		try
		{
			// The version is written into the in-memory store itself before serializing, so each
			// file records the version that wrote it.
			SetVersionNumber(saveData);
			var serializedData = SerializationUtility.SerializeValue(saveData, DataFormat.Binary);
			await File.WriteAllBytesAsync(path, serializedData);
			// Divides by 1000, so 2500 bytes is logged as 2.5.
			float kb = serializedData.Length / 1000f;
			Debug.Log($"Saved to {path} ({kb} Kb)");
		}
		catch (Exception e)
		{
			Debug.LogError($"Failed to write save at {path} - {e} {e.StackTrace}");
		}
	}

	/// <summary>
	/// The run and global files are loaded independently; a failure in one does not affect the
	/// other.
	/// </summary>
	public static async Task LoadFromDisk()
	{
		string path = GetSavePath();
		if (HasRunSave())
		{
			try
			{
				var runData = await GetSaveDataFromDisk(GetSavePath());
				Instance.runSaveData = runData;
			}
			catch (Exception e)
			{
				Debug.LogError($"Error loading run Save... {e} {e.StackTrace}");
				Instance.runSaveData = new SaveData();
			}
		}
		else
		{
			Instance.runSaveData = new SaveData();
		}

		if (HasGlobalSave())
		{
			try
			{
				var globalData = await GetSaveDataFromDisk(GetGlobalSavePath());
				Instance.globalSaveData = globalData;
				Debug.Log($"Loaded global save from {GetGlobalSavePath()}");
			}
			catch (Exception e)
			{
				Debug.LogError($"Error loading global save... {e} {e.StackTrace}");
				Instance.globalSaveData = new SaveData();
			}
		}
		else
		{
			Instance.globalSaveData = new SaveData();
		}

		// Raised after both stores are assigned, including when either load fell back to an empty
		// store.
		OnAfterLoad?.Invoke();
	}

	private static async Task<SaveData> GetSaveDataFromDisk(string path)
	{
		var bytes = await File.ReadAllBytesAsync(path);
		var saveData = SerializationUtility.DeserializeValue<SaveData>(bytes, DataFormat.Binary);

		if (saveData == null)
		{
			// Throwing here sends a null result into LoadFromDisk's catch, which substitutes an
			// empty store.
			throw new Exception("Deserialized SaveData is null");
		}
		return saveData;
	}

	public static void DeleteRunSave()
	{
		var path = GetSavePath();
		if (HasRunSave())
		{
			File.Delete(path);
			Debug.Log($"Deleted save file at {path}");
		}
		else
		{
			Debug.Log($"No save file found at {path}");
		}

		// The in-memory run store is reset whether or not a file existed.
		Instance.runSaveData = new SaveData();
	}

	public static void DeleteGlobalSave()
	{
		var path = GetGlobalSavePath();
		if (HasGlobalSave())
		{
			File.Delete(path);
			Debug.Log($"Deleted save file at {path}");
		}
		else
		{
			Debug.Log($"No save file found at {path}");
		}
		Instance.globalSaveData = new SaveData();
	}

	public static void DeleteUnlockAllBackupGlobalSave()
	{
		var path = GetBackupGlobalSavePath();
		if (File.Exists(path))
		{
			File.Delete(path);
			Debug.Log($"Deleted backup save file at {path}");
		}
		else
		{
			Debug.Log($"No backup save file found at {path}");
		}
		// Clears the flag in memory only; it reaches disk with the next global save.
		SetGlobalValue("HasUsedUnlockAll", false);
	}

	private static async Task CreateBackupIfNeeded()
	{
		// 1. Root folder where all backups live
		string backupsRoot = Path.Combine(Application.persistentDataPath, "SaveBackups");

		// 2. Date folder, like "25-12-08"
		string dateFolder = DateTime.Now.ToString("dd-MM-yy", CultureInfo.InvariantCulture);

		// 3. Time folder, something like "13-29"
		string timeFolder = DateTime.Now.ToString("HH-mm", CultureInfo.InvariantCulture);

		// 4. Build the nested date/time path
		string dateRootPath = Path.Combine(backupsRoot, dateFolder);

		// The GUID suffix keeps two saves made within the same minute from writing into the same
		// folder.
		string backupId = Guid.NewGuid().ToString();

		string timeBackupPath = Path.Combine(dateRootPath, $"Backup-{timeFolder}-{backupId}");

		// 5. Make sure that folder exists
		Directory.CreateDirectory(timeBackupPath);

		// 6. Resolve each save file path
		string globalPath = GetGlobalSavePath();
		string divePath = GetSavePath();

		// 7. If global save exists, copy into timestamped directory
		if (File.Exists(globalPath))
		{
			string globalBackup = Path.Combine(timeBackupPath, globalSaveFileName);
			File.Copy(globalPath, globalBackup, overwrite: true);
			Debug.Log("Global backup created at " + globalBackup);
		}

		// 8. Same for dive save
		if (File.Exists(divePath))
		{
			string diveBackup = Path.Combine(timeBackupPath, diveSaveFileName);
			File.Copy(divePath, diveBackup, overwrite: true);
			Debug.Log("Dive backup created at " + diveBackup);
		}

		// 9. Cleanup old backups (keep last 7)
		CleanupOldBackups(backupsRoot, 7);

		// Everything above runs synchronously; awaiting a completed task only lets the method keep
		// its async signature.
		await Task.CompletedTask;
	}

	/// <summary>
	/// Pruning counts date folders, not individual backups: all backups from one day share one
	/// folder and count as one. With nine parsable date folders and foldersToKeep of 7, the two
	/// oldest are deleted recursively. Folders whose names do not parse as dd-MM-yy are never
	/// deleted.
	/// </summary>
	private static void CleanupOldBackups(string backupsRoot, int foldersToKeep)
	{
		try
		{
			if (!Directory.Exists(backupsRoot))
			{
				return;
			}

			// 1. Read all subdirectories inside SaveBackups
			var dirs = Directory.GetDirectories(backupsRoot);

			// 2. Try to parse each folder name into a DateTime
			var parsed = new List<(string path, DateTime date)>();
			foreach (var dir in dirs)
			{
				string name = Path.GetFileName(dir);
				if (DateTime.TryParseExact(name, "dd-MM-yy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
				{
					parsed.Add((dir, date));
				}
				// If parsing fails, we silently ignore it.
			}

			// 3. Sort by date (newest first)
			parsed.Sort((a, b) => b.date.CompareTo(a.date));

			// 4. Delete everything beyond the newest [foldersToKeep]
			for (int i = foldersToKeep; i < parsed.Count; i++)
			{
				Directory.Delete(parsed[i].path, recursive: true);
				Debug.Log("Deleted old backup folder: " + Path.GetFileName(parsed[i].path));
			}
		}
		catch (Exception ex)
		{
			// An I/O error stops the remaining deletions but only produces a warning, leaving the
			// save itself unaffected.
			Debug.LogWarning("Failed to cleanup old backups: " + ex.Message);
		}
	}

	public static bool HasRunSave() => File.Exists(GetSavePath());
	public static bool HasGlobalSave() => File.Exists(GetGlobalSavePath());
	private static string GetSavePath() => Application.persistentDataPath + "/" + diveSaveFileName;
	private static string GetGlobalSavePath() => Application.persistentDataPath + "/" + globalSaveFileName;
	private static string GetBackupGlobalSavePath() => Application.persistentDataPath + "/backup_" + globalSaveFileName;

	private static void SetVersionNumber(SaveData saveData)
	{
		// Stored under a fixed key alongside the gameplay values, so it is read back with the
		// other keys when the file is loaded.
		saveData.Set("GameVersionNumber", Application.version);
	}
}
