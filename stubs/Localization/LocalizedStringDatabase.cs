// Stand-in for UnityEngine.Localization.Settings.LocalizedStringDatabase: a plain stand-in, not Unity's code.
// The baked-in tables are Unity assets this project lacks: a table that the TableProvider doesn't give is made empty
// (with the collection's shared keys) and kept, so entries added to it later are found.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization.Settings
{
    public class LocalizedStringDatabase
    {
        private readonly Dictionary<(string collection, string code), StringTable> tables = new Dictionary<(string, string), StringTable>();
        private readonly Dictionary<string, SharedTableData> sharedData = new Dictionary<string, SharedTableData>();

        public ITableProvider TableProvider { get; set; }

        public StringTable GetTable(TableReference tableReference, Locale locale = null)
        {
            locale ??= LocalizationSettings.SelectedLocale;
            var name = tableReference.TableCollectionName;
            var key = (name, locale.Identifier.Code);
            if (tables.TryGetValue(key, out var table))
            {
                return table;
            }
            table = TableProvider?.ProvideTableAsync<StringTable>(name, locale).Result;
            if (table == null)
            {
                if (!sharedData.TryGetValue(name, out var shared))
                {
                    shared = sharedData[name] = ScriptableObject.CreateInstance<SharedTableData>();
                    shared.TableCollectionName = name;
                }
                table = ScriptableObject.CreateInstance<StringTable>();
                table.SharedData = shared;
                table.LocaleIdentifier = locale.Identifier;
            }
            return tables[key] = table;
        }

        public AsyncOperationHandle<IList<StringTable>> GetAllTables(Locale locale = null)
        {
            var names = tables.Keys.Select(key => key.collection).Distinct().ToList();
            return new AsyncOperationHandle<IList<StringTable>>(names.Select(name => GetTable(name, locale)).ToList());
        }
    }
}
