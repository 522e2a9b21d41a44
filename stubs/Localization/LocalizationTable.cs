// Stand-in for UnityEngine.Localization.Tables.LocalizationTable: a plain stand-in, not Unity's code.
namespace UnityEngine.Localization.Tables
{
    public abstract class LocalizationTable : ScriptableObject
    {
        [SerializeField] private LocaleIdentifier m_LocaleId;
        [SerializeField] private SharedTableData m_SharedData;

        public LocaleIdentifier LocaleIdentifier
        {
            get => m_LocaleId;
            set => m_LocaleId = value;
        }

        public SharedTableData SharedData
        {
            get => m_SharedData;
            set => m_SharedData = value;
        }

        public string TableCollectionName => m_SharedData?.TableCollectionName;
    }
}
