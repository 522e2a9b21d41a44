/*
 * Serves string tables for custom locales, recognised by their FallbackLocale metadata, by
 * wrapping the CSV-built table in an already completed operation. Any other request gets a default
 * handle instead.
 */
using UnityEngine.Localization;
using UnityEngine.Localization.Metadata;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

[System.Serializable]
public class CustomTableProvider : ITableProvider
{
	public UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<TTable> ProvideTableAsync<TTable>(string tableCollectionName, Locale locale) where TTable : LocalizationTable
	{
		if (typeof(TTable) != typeof(StringTable) || locale.Metadata.GetMetadata<FallbackLocale>() == null)
			return default;
		return LocalizationSettings.ResourceManager.CreateCompletedOperation(CustomLocalizationsManager.GetCustomStringTable(tableCollectionName, locale) as TTable, null);
	}
}
