// Stand-in for UnityEngine.Localization.LocalizedString: a plain stand-in, not Unity's code.
// Looks the entry up in the selected (or override) locale's table, then in its FallbackLocale's; if neither has it,
// the entry key is shown. Smart entries get {name} from the local variables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine.Localization.Metadata;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    [Serializable]
    public class LocalizedString
    {
        [SerializeField] private TableReference m_TableReference;
        [SerializeField] private TableEntryReference m_TableEntryReference;
        private Dictionary<string, IVariable> variables;
        [NonSerialized] private ChangeHandler changeHandler;

        public delegate void ChangeHandler(string value);

        public LocalizedString()
        {
        }

        public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
        {
            m_TableReference = tableReference;
            m_TableEntryReference = entryReference;
        }

        [field: NonSerialized]
        public Locale LocaleOverride { get; set; }

        public bool IsEmpty => string.IsNullOrEmpty(m_TableReference.TableCollectionName) || (string.IsNullOrEmpty(m_TableEntryReference.Key) && m_TableEntryReference.KeyId == 0);

        public IVariable this[string name]
        {
            set
            {
                (variables ??= new Dictionary<string, IVariable>())[name] = value;
                RefreshString();
            }
        }

        public event ChangeHandler StringChanged
        {
            add
            {
                if (changeHandler == null)
                {
                    LocalizationSettings.SelectedLocaleChanged += OnSelectedLocaleChanged;
                }
                changeHandler += value;
                if (!IsEmpty)
                {
                    value(GetLocalizedString());
                }
            }
            remove
            {
                changeHandler -= value;
                if (changeHandler == null)
                {
                    LocalizationSettings.SelectedLocaleChanged -= OnSelectedLocaleChanged;
                }
            }
        }

        public bool RefreshString()
        {
            if (changeHandler == null || IsEmpty)
            {
                return false;
            }
            changeHandler(GetLocalizedString());
            return true;
        }

        public string GetLocalizedString()
        {
            if (IsEmpty)
            {
                return "";
            }
            var locale = LocaleOverride ?? LocalizationSettings.SelectedLocale;
            var entry = FindEntry(locale) ?? FindEntry(locale.Metadata.GetMetadata<FallbackLocale>()?.Locale);
            if (entry == null)
            {
                return string.IsNullOrEmpty(m_TableEntryReference.Key) ? m_TableEntryReference.KeyId.ToString() : m_TableEntryReference.Key;
            }
            if (entry.IsSmart)
            {
                // Only plain {name} placeholders are filled, and only from this string's own
                // variables, while any other placeholder stays as written; Unity's Smart Format
                // also handles formatters, arguments, nested selectors and global variables.
                return Regex.Replace(entry.Value, @"\{([^{}:]+)\}", match => variables != null && variables.TryGetValue(match.Groups[1].Value, out var variable)
                    ? Convert.ToString(variable?.GetSourceValue(null), CultureInfo.CurrentCulture) : match.Value);
            }
            return entry.Value;
        }

        private StringTableEntry FindEntry(Locale locale)
        {
            if (locale == null)
            {
                return null;
            }
            var table = LocalizationSettings.StringDatabase.GetTable(m_TableReference, locale);
            var entry = string.IsNullOrEmpty(m_TableEntryReference.Key) ? table.GetEntry(m_TableEntryReference.KeyId) : table.GetEntry(m_TableEntryReference.Key);
            return string.IsNullOrEmpty(entry?.Value) ? null : entry;
        }

        private void OnSelectedLocaleChanged(Locale locale)
        {
            RefreshString();
        }
    }
}
