// Stand-in for UnityEngine.Localization.Settings.ITableProvider: a plain stand-in, not Unity's code.
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization.Settings
{
    public interface ITableProvider
    {
        AsyncOperationHandle<TTable> ProvideTableAsync<TTable>(string tableCollectionName, Locale locale) where TTable : LocalizationTable;
    }
}
