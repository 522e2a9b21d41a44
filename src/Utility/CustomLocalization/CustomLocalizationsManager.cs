/*
 * Exports the built-in string tables to CSV templates under persistent data, and builds
 * StringTables at runtime from CSV files placed in per-locale folders.
 * GenerateLocalizationTemplates iterates LocalesLoader.bakedInLocales, so it produces nothing
 * until that list is filled; it yields on each locale's table load, so it must be run as a
 * coroutine. GetCustomStringTable reads "Localization/<locale code>/<collection>.csv", borrows the
 * shared key data of the English table of the same collection, and caches the built table so later
 * requests skip the file.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

public static class CustomLocalizationsManager
{
	/// <summary>
	/// Keyed by the collection name concatenated with the Locale's string form. Entries are never
	/// removed, so a CSV edited after its first load is not re-read while this static field lives.
	/// </summary>
	private static Dictionary<string, StringTable> customTables = new();

	public static string GetCustomLocalizationsFoldersPath() => Application.persistentDataPath + "/Localization";

	public static IEnumerator GenerateLocalizationTemplates()
	{
		string CUSTOM_TEMPLATES_BASE_PATH = Application.persistentDataPath + "/Localization Templates";
		if (!Directory.Exists(CUSTOM_TEMPLATES_BASE_PATH))
		{
			Directory.CreateDirectory(CUSTOM_TEMPLATES_BASE_PATH);
		}

		foreach (var locale in LocalesLoader.bakedInLocales)
		{
			var localeTemplatePath = CUSTOM_TEMPLATES_BASE_PATH + "/" + locale.Identifier.Code;
			if (!Directory.Exists(localeTemplatePath))
			{
				Directory.CreateDirectory(localeTemplatePath);
			}

			var asyncOp = LocalizationSettings.StringDatabase.GetAllTables(locale);
			// Yielding the handle waits for the load to finish before Result is read.
			yield return asyncOp;

			var stringTables = asyncOp.Result;

			// A null result skips this locale, leaving its template folder empty.
			if (stringTables == null)
			{
				Debug.LogWarning("No tables found for locale " + locale.Identifier.Code);
				continue;
			}

			foreach (var table in stringTables)
			{
				// One file per table collection; File.WriteAllText overwrites any earlier template
				// of the same name.
				File.WriteAllText(localeTemplatePath + "/" + table.TableCollectionName + ".csv", GetTableCsvContent(table));
			}
		}
	}

	/// <summary>
	/// Writes a "Key,Value" header, then one line per entry. A field containing a comma, newline or
	/// quote is wrapped in quotes with inner quotes doubled, so say "hi", ok becomes "say ""hi"",
	/// ok". A null field is dropped, so a null value yields a row holding only the key.
	/// </summary>
	private static string GetTableCsvContent(StringTable table)
	{
		var columns = new List<string>() { "Key", "Value" };
		var rows = new List<(string key, string value)>();
		foreach (var item in table)
		{
			rows.Add((item.Value.Key, item.Value.Value));
		}

		string ToCsvString(List<string> columnNames, List<(string key, string value)> rows)
		{
			var csv = new StringBuilder();

			// ----- HEADER (column names) -----
			csv.AppendLine(string.Join(",", columnNames));

			// ----- ROWS -----
			foreach (var (key, value) in rows)
			{
				var fields = new List<string> { key, value };

				// Escape quotes by doubling them
				var escapedFields = new List<string>();
				foreach (var item in fields)
				{
					if (item == null)
						continue;
					else if (item.Contains(",") || item.Contains("\n") || item.Contains("\""))
					{
						var escaped = item.Replace("\"", "\"\"");
						escapedFields.Add($"\"{escaped}\"");
					}
					else
					{
						escapedFields.Add(item);
					}
				}

				csv.AppendLine(string.Join(",", escapedFields));
			}

			return csv.ToString();
		}

		return ToCsvString(columns, rows);
	}

	public static StringTable GetCustomStringTable(string tableCollectionName, Locale locale)
	{
		if (customTables.ContainsKey(tableCollectionName + locale))
			return customTables[tableCollectionName + locale];
		var path = GetCustomLocalizationsFoldersPath() + "/" + locale.Identifier.Code + "/" + tableCollectionName + ".csv";
		// A null return here is passed on by CustomTableProvider as the completed table.
		if (!File.Exists(path))
		{
			Debug.LogError("Table " + path + " not found.");
			return null;
		}

		// Load CSV
		var csv = CsvParser.ParseCsvString(File.ReadAllText(path));

		// Build String Table
		var newTable = ScriptableObject.CreateInstance<StringTable>();

		// The English table must exist for this collection; its SharedData supplies the key ids,
		// so CSV keys resolve to the same entries as the built-in tables.
		var sharedData = LocalizationSettings.StringDatabase.GetTable(tableCollectionName, Locale.CreateLocale("en")).SharedData;
		newTable.SharedData = sharedData;
		newTable.LocaleIdentifier = locale.Identifier;

		foreach (var row in csv)
		{
			// Rows with fewer than two cells are logged and skipped; any cells after the second
			// are ignored.
			if (row.Count < 2)
			{
				Debug.LogError($"Row {row[0]} (size: {row.Count}) in table {path} has less than 2 columns.");
				continue;
			}
			newTable.AddEntry(row[0], row[1]);
			// Marking every entry as a Smart String lets CSV values use the same placeholders as
			// the built-in text.
			newTable.GetEntry(row[0]).IsSmart = true;
		}
		customTables.Add(tableCollectionName + locale, newTable);

		return newTable;
	}
}
